using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.IOF;
using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml;

namespace GaldaVio.SiTimingBase.IOF {
	#pragma warning disable 1591

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class PersonStart {
		
		private Id entryIdField;
		
		private Person personField;
		
		private Organisation organisationField;
		
		private PersonRaceStart[] startField;
		
		private Extensions extensionsField;
		
		private System.DateTime modifyTimeField;
		
		private bool modifyTimeFieldSpecified;

        public Id EntryId
        {
            get
            {
                return this.entryIdField;
            }
            set
            {
                this.entryIdField = value;
            }
        }

        public Person Person
        {
            get
            {
                return this.personField;
            }
            set
            {
                this.personField = value;
            }
        }

        public Organisation Organisation
        {
            get
            {
                return this.organisationField;
            }
            set
            {
                this.organisationField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Start")]
        public PersonRaceStart[] Start
        {
            get
            {
                return this.startField;
            }
            set
            {
                this.startField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime
        {
            get
            {
                if ((this.modifyTimeForXmlSerialiserSpecified == false)) {
                    return default(System.Nullable<System.DateTime>);
                }
                else {
                    return new System.Nullable<System.DateTime>(this.modifyTimeForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false)) {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                }
                else {
                    this.modifyTimeForXmlSerialiser = value.Value;
                    this.modifyTimeForXmlSerialiserSpecified = true;
                }
            }
        }
		
		[System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
		public System.DateTime modifyTimeForXmlSerialiser {
			get {
				return this.modifyTimeField;
			}
			set {
				this.modifyTimeField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool modifyTimeForXmlSerialiserSpecified {
			get {
				return this.modifyTimeFieldSpecified;
			}
			set {
				this.modifyTimeFieldSpecified = value;
			}
		}

		public PersonStart() {
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class StartName {
		
		private string raceNumberField;

		private string valueField;

		[System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
		public string raceNumber
		{
			get
			{
				return this.raceNumberField;
			}
			set
			{
				this.raceNumberField = value;
			}
		}

		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value
		{
			get
			{
				return this.valueField;
			}
			set
			{
				this.valueField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class ClassStart {
		
		private Class classField;
		
		private SimpleRaceCourse[] courseField;
		
		private StartName[] startNameField;
		
		private PersonStart[] personStartField;
		
		private TeamStart[] teamStartField;
		
		private Extensions extensionsField;
		
		private double timeResolutionField;
		
		private System.DateTime modifyTimeField;
		
		private bool modifyTimeFieldSpecified;
		
		public ClassStart() {
			this.timeResolutionField = 1D;
		}

		public Class Class {
			get {
				return this.classField;
			}
			set {
				this.classField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("Course")]
		public SimpleRaceCourse[] Course {
			get {
				return this.courseField;
			}
			set {
				this.courseField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("StartName")]
		public StartName[] StartName {
			get {
				return this.startNameField;
			}
			set {
				this.startNameField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("PersonStart")]
		public PersonStart[] PersonStart {
			get {
				return this.personStartField;
			}
			set {
				this.personStartField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("TeamStart")]
		public TeamStart[] TeamStart {
			get {
				return this.teamStartField;
			}
			set {
				this.teamStartField = value;
			}
		}

		public Extensions Extensions {
			get {
				return this.extensionsField;
			}
			set {
				this.extensionsField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1D)]
		public double timeResolution {
			get {
				return this.timeResolutionField;
			}
			set {
				this.timeResolutionField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public System.Nullable<System.DateTime> modifyTime {
			get {
				if ((this.modifyTimeForXmlSerialiserSpecified == false)) {
					return default(System.Nullable<System.DateTime>);
				}
				else {
					return new System.Nullable<System.DateTime>(this.modifyTimeForXmlSerialiser);
				}
			}
			set {
				if ((value.HasValue == false)) {
					this.modifyTimeForXmlSerialiserSpecified = false;
				}
				else {
					this.modifyTimeForXmlSerialiser = value.Value;
					this.modifyTimeForXmlSerialiserSpecified = true;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
		public System.DateTime modifyTimeForXmlSerialiser {
			get {
				return this.modifyTimeField;
			}
			set {
				this.modifyTimeField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool modifyTimeForXmlSerialiserSpecified {
			get {
				return this.modifyTimeFieldSpecified;
			}
			set {
				this.modifyTimeFieldSpecified = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class TeamMemberCourseAssignment {
		
		private Id entryIdField;
		
		private string bibNumberField;
		
		private string legField;
		
		private string legOrderField;
		
		private string teamMemberNameField;
		
		private string courseNameField;
		
		private string courseFamilyField;
		
		private Extensions extensionsField;

        public Id EntryId
        {
            get
            {
                return this.entryIdField;
            }
            set
            {
                this.entryIdField = value;
            }
        }

        public string BibNumber
        {
            get
            {
                return this.bibNumberField;
            }
            set
            {
                this.bibNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Leg
        {
            get
            {
                return this.legField;
            }
            set
            {
                this.legField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string LegOrder
        {
            get
            {
                return this.legOrderField;
            }
            set
            {
                this.legOrderField = value;
            }
        }

        public string TeamMemberName
        {
            get
            {
                return this.teamMemberNameField;
            }
            set
            {
                this.teamMemberNameField = value;
            }
        }

        public string CourseName
        {
            get
            {
                return this.courseNameField;
            }
            set
            {
                this.courseNameField = value;
            }
        }

        public string CourseFamily
        {
            get
            {
                return this.courseFamilyField;
            }
            set
            {
                this.courseFamilyField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class TeamCourseAssignment {
		
		private string bibNumberField;
		
		private string teamNameField;
		
		private string classNameField;
		
		private TeamMemberCourseAssignment[] teamMemberCourseAssignmentField;
		
		private Extensions extensionsField;

        public string BibNumber
        {
            get
            {
                return this.bibNumberField;
            }
            set
            {
                this.bibNumberField = value;
            }
        }

        public string TeamName
        {
            get
            {
                return this.teamNameField;
            }
            set
            {
                this.teamNameField = value;
            }
        }

        public string ClassName
        {
            get
            {
                return this.classNameField;
            }
            set
            {
                this.classNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TeamMemberCourseAssignment")]
        public TeamMemberCourseAssignment[] TeamMemberCourseAssignment
        {
            get
            {
                return this.teamMemberCourseAssignmentField;
            }
            set
            {
                this.teamMemberCourseAssignmentField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class PersonCourseAssignment {
		
		private Id entryIdField;
		
		private string bibNumberField;
		
		private string personNameField;
		
		private string classNameField;
		
		private string courseNameField;
		
		private string courseFamilyField;
		
		private Extensions extensionsField;

        public Id EntryId
        {
            get
            {
                return this.entryIdField;
            }
            set
            {
                this.entryIdField = value;
            }
        }

        public string BibNumber
        {
            get
            {
                return this.bibNumberField;
            }
            set
            {
                this.bibNumberField = value;
            }
        }

        public string PersonName
        {
            get
            {
                return this.personNameField;
            }
            set
            {
                this.personNameField = value;
            }
        }

        public string ClassName
        {
            get
            {
                return this.classNameField;
            }
            set
            {
                this.classNameField = value;
            }
        }

        public string CourseName
        {
            get
            {
                return this.courseNameField;
            }
            set
            {
                this.courseNameField = value;
            }
        }

        public string CourseFamily
        {
            get
            {
                return this.courseFamilyField;
            }
            set
            {
                this.courseFamilyField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class ClassCourseAssignment {
		
		private Id classIdField;
		
		private string classNameField;
		
		private string[] allowedOnLegField;
		
		private string courseNameField;
		
		private string courseFamilyField;
		
		private Extensions extensionsField;
		
		private string numberOfCompetitorsField;

        public Id ClassId
        {
            get
            {
                return this.classIdField;
            }
            set
            {
                this.classIdField = value;
            }
        }

        public string ClassName
        {
            get
            {
                return this.classNameField;
            }
            set
            {
                this.classNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("AllowedOnLeg", DataType="integer")]
        public string[] AllowedOnLeg
        {
            get
            {
                return this.allowedOnLegField;
            }
            set
            {
                this.allowedOnLegField = value;
            }
        }

        public string CourseName
        {
            get
            {
                return this.courseNameField;
            }
            set
            {
                this.courseNameField = value;
            }
        }

        public string CourseFamily
        {
            get
            {
                return this.courseFamilyField;
            }
            set
            {
                this.courseFamilyField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string numberOfCompetitors
        {
            get
            {
                return this.numberOfCompetitorsField;
            }
            set
            {
                this.numberOfCompetitorsField = value;
            }
        }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class CourseControl {
		
		private string[] controlField;
		
		private string mapTextField;
		
		private MapPosition mapTextPositionField;
		
		private double legLengthField;
		
		private bool legLengthFieldSpecified;
		
		private double scoreField;
		
		private bool scoreFieldSpecified;
		
		private Extensions extensionsField;
		
		private ControlType typeField;
		
		private bool typeFieldSpecified;
		
		private bool randomOrderField;
		
		private CourseControlSpecialInstruction specialInstructionField;
		
		private double tapedRouteLengthField;
		
		private bool tapedRouteLengthFieldSpecified;
		
		private System.DateTime modifyTimeField;
		
		private bool modifyTimeFieldSpecified;

        public CourseControl()
        {
            this.randomOrderField = false;
            this.specialInstructionField = CourseControlSpecialInstruction.None;
        }

        [System.Xml.Serialization.XmlElementAttribute("Control")]
        public string[] Control
        {
            get
            {
                return this.controlField;
            }
            set
            {
                this.controlField = value;
            }
        }

        public string MapText
        {
            get
            {
                return this.mapTextField;
            }
            set
            {
                this.mapTextField = value;
            }
        }

        public MapPosition MapTextPosition
        {
            get
            {
                return this.mapTextPositionField;
            }
            set
            {
                this.mapTextPositionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<double> LegLength
        {
            get
            {
                if ((this.LegLengthForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<double>);
                }
                else
                {
                    return new System.Nullable<double>(this.LegLengthForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.LegLengthForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.LegLengthForXmlSerialiser = value.Value;
                    this.LegLengthForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("LegLength")]
        public double LegLengthForXmlSerialiser
        {
            get
            {
                return this.legLengthField;
            }
            set
            {
                this.legLengthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LegLengthForXmlSerialiserSpecified
        {
            get
            {
                return this.legLengthFieldSpecified;
            }
            set
            {
                this.legLengthFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<double> Score
        {
            get
            {
                if ((this.ScoreForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<double>);
                }
                else
                {
                    return new System.Nullable<double>(this.ScoreForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.ScoreForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.ScoreForXmlSerialiser = value.Value;
                    this.ScoreForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Score")]
        public double ScoreForXmlSerialiser
        {
            get
            {
                return this.scoreField;
            }
            set
            {
                this.scoreField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScoreForXmlSerialiserSpecified
        {
            get
            {
                return this.scoreFieldSpecified;
            }
            set
            {
                this.scoreFieldSpecified = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<ControlType> type
        {
            get
            {
                if ((this.typeForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<ControlType>);
                }
                else
                {
                    return new System.Nullable<ControlType>(this.typeForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.typeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.typeForXmlSerialiser = value.Value;
                    this.typeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public ControlType typeForXmlSerialiser
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool typeForXmlSerialiserSpecified
        {
            get
            {
                return this.typeFieldSpecified;
            }
            set
            {
                this.typeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool randomOrder
        {
            get
            {
                return this.randomOrderField;
            }
            set
            {
                this.randomOrderField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CourseControlSpecialInstruction.None)]
        public CourseControlSpecialInstruction specialInstruction
        {
            get
            {
                return this.specialInstructionField;
            }
            set
            {
                this.specialInstructionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<double> tapedRouteLength
        {
            get
            {
                if ((this.tapedRouteLengthForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<double>);
                }
                else
                {
                    return new System.Nullable<double>(this.tapedRouteLengthForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.tapedRouteLengthForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.tapedRouteLengthForXmlSerialiser = value.Value;
                    this.tapedRouteLengthForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("tapedRouteLength")]
        public double tapedRouteLengthForXmlSerialiser
        {
            get
            {
                return this.tapedRouteLengthField;
            }
            set
            {
                this.tapedRouteLengthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool tapedRouteLengthForXmlSerialiserSpecified
        {
            get
            {
                return this.tapedRouteLengthFieldSpecified;
            }
            set
            {
                this.tapedRouteLengthFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime
        {
            get
            {
                if ((this.modifyTimeForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<System.DateTime>);
                }
                else
                {
                    return new System.Nullable<System.DateTime>(this.modifyTimeForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.modifyTimeForXmlSerialiser = value.Value;
                    this.modifyTimeForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser
        {
            get
            {
                return this.modifyTimeField;
            }
            set
            {
                this.modifyTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified
        {
            get
            {
                return this.modifyTimeFieldSpecified;
            }
            set
            {
                this.modifyTimeFieldSpecified = value;
            }
        }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class Course {
		
		private Id idField;
		
		private string nameField;
		
		private string courseFamilyField;
		
		private double lengthField;
		
		private bool lengthFieldSpecified;
		
		private double climbField;
		
		private bool climbFieldSpecified;
		
		private CourseControl[] courseControlField;
		
		private string mapIdField;
		
		private Extensions extensionsField;
		
		private string numberOfCompetitorsField;
		
		private System.DateTime modifyTimeField;
		
		private bool modifyTimeFieldSpecified;

        public Id Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string CourseFamily
        {
            get
            {
                return this.courseFamilyField;
            }
            set
            {
                this.courseFamilyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<double> Length
        {
            get
            {
                if ((this.LengthForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<double>);
                }
                else
                {
                    return new System.Nullable<double>(this.LengthForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.LengthForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.LengthForXmlSerialiser = value.Value;
                    this.LengthForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public double LengthForXmlSerialiser
        {
            get
            {
                return this.lengthField;
            }
            set
            {
                this.lengthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LengthForXmlSerialiserSpecified
        {
            get
            {
                return this.lengthFieldSpecified;
            }
            set
            {
                this.lengthFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<double> Climb
        {
            get
            {
                if ((this.ClimbForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<double>);
                }
                else
                {
                    return new System.Nullable<double>(this.ClimbForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.ClimbForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.ClimbForXmlSerialiser = value.Value;
                    this.ClimbForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Climb")]
        public double ClimbForXmlSerialiser
        {
            get
            {
                return this.climbField;
            }
            set
            {
                this.climbField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClimbForXmlSerialiserSpecified
        {
            get
            {
                return this.climbFieldSpecified;
            }
            set
            {
                this.climbFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CourseControl")]
        public CourseControl[] CourseControl
        {
            get
            {
                return this.courseControlField;
            }
            set
            {
                this.courseControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string MapId
        {
            get
            {
                return this.mapIdField;
            }
            set
            {
                this.mapIdField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string numberOfCompetitors
        {
            get
            {
                return this.numberOfCompetitorsField;
            }
            set
            {
                this.numberOfCompetitorsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime
        {
            get
            {
                if ((this.modifyTimeForXmlSerialiserSpecified == false))
                {
                    return default(System.Nullable<System.DateTime>);
                }
                else
                {
                    return new System.Nullable<System.DateTime>(this.modifyTimeForXmlSerialiser);
                }
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                }
                else
                {
                    this.modifyTimeForXmlSerialiser = value.Value;
                    this.modifyTimeForXmlSerialiserSpecified = true;
                }
            }
        }
		
		[System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
		public System.DateTime modifyTimeForXmlSerialiser {
			get {
				return this.modifyTimeField;
			}
			set {
				this.modifyTimeField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool modifyTimeForXmlSerialiserSpecified {
			get {
				return this.modifyTimeFieldSpecified;
			}
			set {
				this.modifyTimeFieldSpecified = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class Map {
		
		private Id idField;

		private Image imageField;

		private double scaleField;

		private MapPosition mapPositionTopLeftField;

		private MapPosition mapPositionBottomRightField;

		private Extensions extensionsField;

		public Id Id
		{
			get
			{
				return this.idField;
			}
			set
			{
				this.idField = value;
			}
		}

		public Image Image
		{
			get
			{
				return this.imageField;
			}
			set
			{
				this.imageField = value;
			}
		}

		public double Scale
		{
			get
			{
				return this.scaleField;
			}
			set
			{
				this.scaleField = value;
			}
		}

		public MapPosition MapPositionTopLeft
		{
			get
			{
				return this.mapPositionTopLeftField;
			}
			set
			{
				this.mapPositionTopLeftField = value;
			}
		}

		public MapPosition MapPositionBottomRight
		{
			get
			{
				return this.mapPositionBottomRightField;
			}
			set
			{
				this.mapPositionBottomRightField = value;
			}
		}

		public Extensions Extensions
		{
			get
			{
				return this.extensionsField;
			}
			set
			{
				this.extensionsField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
	public class RaceCourseData {
		
		private Map[] mapField;
		
		private Control[] controlField;
		
		private Course[] courseField;
		
		private ClassCourseAssignment[] classCourseAssignmentField;
		
		private PersonCourseAssignment[] personCourseAssignmentField;
		
		private TeamCourseAssignment[] teamCourseAssignmentField;
		
		private Extensions extensionsField;
		
		private string raceNumberField;

        [System.Xml.Serialization.XmlElementAttribute("Map")]
        public Map[] Map
        {
            get
            {
                return this.mapField;
            }
            set
            {
                this.mapField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Control")]
        public Control[] Control
        {
            get
            {
                return this.controlField;
            }
            set
            {
                this.controlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Course")]
        public Course[] Course
        {
            get
            {
                return this.courseField;
            }
            set
            {
                this.courseField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ClassCourseAssignment")]
        public ClassCourseAssignment[] ClassCourseAssignment
        {
            get
            {
                return this.classCourseAssignmentField;
            }
            set
            {
                this.classCourseAssignmentField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PersonCourseAssignment")]
        public PersonCourseAssignment[] PersonCourseAssignment
        {
            get
            {
                return this.personCourseAssignmentField;
            }
            set
            {
                this.personCourseAssignmentField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TeamCourseAssignment")]
        public TeamCourseAssignment[] TeamCourseAssignment
        {
            get
            {
                return this.teamCourseAssignmentField;
            }
            set
            {
                this.teamCourseAssignmentField = value;
            }
        }

        public Extensions Extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string raceNumber
        {
            get
            {
                return this.raceNumberField;
            }
            set
            {
                this.raceNumberField = value;
            }
        }
	}
	#pragma warning restore 1591
}
