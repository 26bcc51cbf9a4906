/*
 * Edits the membership types stored on the singleton record, with one bordered row control per
 * type: standard types are shown folded and read-only, custom types are editable. Row controls are
 * kept and reused rather than deleted, so removing a row only hides it, and
 * nextMembershipTypeToActivate marks the slot that Add will show next. On save, each stored custom
 * type is matched by name against the visible rows to find out whether it was removed or changed.
 * SaveQuestions asks for confirmation where card archive records are affected, and Save deletes
 * those records and stores the new custom list in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.WinBase;
using RalteRel = GaldaVio.SiTiming.SiTiming;
using RalteRelDatabase = GaldaVio.SiTimingBase.SiTimingDatabase;
using RalteRelBase = GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming {
	public class CardArchiveMembershipTypesView : View<RalteRel, RalteRelDatabase, DataTableCacheGetSingleton>, ISaveView {
		/// <summary>
		/// Pairs a stored custom type with its edited replacement of the same name, which is null
		/// when no visible row has that name, and holds the card archive records that use the
		/// stored type.
		/// </summary>
		private class MembershipTypeChange {
			public enum ChangeStatus {
				Unchanged,
				Changed,
				Removed,
			}

			public MembershipTypeChange( MembershipTypeConfig membershipTypeExisting, MembershipTypeConfig membershipTypeNew, CardArchive[] cardArchiveRecords ) {
				MembershipTypeExisting = membershipTypeExisting;
				MembershipTypeNew = membershipTypeNew;
				CardArchiveRecords = cardArchiveRecords;
			}

			public MembershipTypeConfig MembershipTypeExisting { get; private set; }
			public MembershipTypeConfig MembershipTypeNew { get; private set; }
			public CardArchive[] CardArchiveRecords { get; private set; }
			public ChangeStatus Status {
				get {
					if ( MembershipTypeNew == null ) {
						return ChangeStatus.Removed;
					}
					if ( !MembershipTypeHelper.AreEqual( MembershipTypeNew, MembershipTypeExisting ) ) {
						return ChangeStatus.Changed;
					}
					return ChangeStatus.Unchanged;
				}
			}
		}

		class MembershipTypeControl : LayoutPanel {
			/// <summary>
			/// Validates each visible row's own fields and rejects two visible rows with the same
			/// name; at the first repeated name, the error is set on the later row's remove button
			/// and the scan stops.
			/// </summary>
			public static bool ValidateControls( CardArchiveMembershipTypesView view ) {
				bool isOK = true;
				List<String> seenMembershipTypes = new List<String>();
				foreach ( MembershipTypeControl control in view.membershipTypes ) {
					if ( control.Visible ) {
						if ( !control.customType.Validate() ) {
							isOK = false;
						}
						if ( control.Value != null ) {
							if ( seenMembershipTypes.Contains( control.Value.Name ) ) {
								control.removeMembershipType.ValidationError = "Cannot have the same membership type twice.";
								isOK = false;
								break;
							}
							seenMembershipTypes.Add( control.Value.Name );
						}
					}
				}
				return isOK;
			}

			CardArchiveMembershipTypesView view;
			/// <summary>
			/// visible says whether the row is in the list at all; hidden says whether its editor
			/// is folded away behind the Show button.
			/// </summary>
			bool visible = true;
			bool hidden = false;
			MembershipTypeCustomControl customType;
			Button hideShow;
			Button removeMembershipType;
			DataLabel labelForHidden;
			Label blankRow;

			public MembershipTypeControl( CardArchiveMembershipTypesView view ) : base( view.membershipPanel, false ) {
				this.view = view;
				Border = true;
				customType = new MembershipTypeCustomControl( this );
				LayoutPanel panel = new LayoutPanel( this, true );
				hideShow = new Button( panel );
				hideShow.ClickDelegate = HideShow;
				removeMembershipType = new Button( panel );
				removeMembershipType.SetImage( "Minus.gif" );
				removeMembershipType.Text = "Remove Membership Type";
				removeMembershipType.ClickDelegate = RemoveMembershipType;
				labelForHidden = new DataLabel( panel );
				// The spacer label is placed in the membership panel rather than inside this row,
				// which is why Configure hides it separately.
				blankRow = new Label( view.membershipPanel ); //Row between the different membership types so that they're easy to differentiate.
			}

			/// <summary>
			/// Visibility follows the row, so a row that is only folded away still counts as
			/// visible here.
			/// </summary>
			public new Boolean Visible {
				get {
					return visible;
				}
				set {
					if ( value == false ) {
						hidden = false; //revert to visible if removed, so that if it's un-removed it will switch back on.
						customType.CanModifyName = true; //For newly-added, removed, re-shown memberships
					}
					visible = value;
					Configure();
				}
			}

			/// <summary>
			/// Standard types are never saved; the edited value cannot tell them, as it sorts level codes.
			/// </summary>
			public bool IsStandard { get; private set; }

			public MembershipTypeConfig Value {
				get {
					return customType.Value;
				}
				set {
					customType.Value = value;
					customType.CanModifyName = false; //Once it's set, can never modify. Shows up here because it's preset membership type.
					labelForHidden.Text = value.Name;
					// Standard types start folded, with the editor and the remove button disabled,
					// so they can be viewed but neither edited nor removed.
					Boolean isStandard = IsStandard = MembershipTypeHelper.IsStandardType( value );
					hidden = isStandard;
					customType.Enabled = !isStandard;
					removeMembershipType.Enabled = !isStandard;
					Configure();
				}
			}

			private void HideShow() {
				hidden = !hidden;
				Configure();
			}

			private void RemoveMembershipType() {
				Visible = false;
			}

			/// <summary>
			/// Every child's visibility comes from the two flags: a removed row shows nothing, a
			/// folded row shows only its buttons and name label, and an open row also shows the
			/// editor.
			/// </summary>
			private void Configure() {
				view.RedrawSmoothly( () => {
					customType.Visible = visible && !hidden;
					customType.Required = customType.Visible; //Need to do this because validation is done AFTER visibility-hiding changes.
					hideShow.Visible = visible;
					hideShow.Text = hidden ? "Show" : "Hide";
					hideShow.SetImage( hidden ? "ToggleDown.gif" : "ToggleUp.gif" );
					removeMembershipType.Visible = visible;
					labelForHidden.Visible = visible && hidden;
					blankRow.Visible = visible;
				} );
			}
		}

		LayoutPanel membershipPanel;
		List<MembershipTypeControl> membershipTypes;
		/// <summary>
		/// Index of the slot Add will show next; slots before it have been shown since the view
		/// opened, and slots from it onward are spare hidden controls.
		/// </summary>
		int nextMembershipTypeToActivate;

		public CardArchiveMembershipTypesView( RalteRel application, View parentView ) : base( application, parentView, false ) {
		}

		protected override void DelayedBuild() {
			membershipPanel = new LayoutPanel( this, false );
			membershipTypes = new List<MembershipTypeControl>();
			Button addMembershipType = new Button( this );
			addMembershipType.SetImage( "Plus.gif" );
			addMembershipType.Text = "Add Membership Type";
			addMembershipType.ClickDelegate = AddMembershipType;
		}

		public override String GetName() {
			return "Membership Types";
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			MembershipTypeConfig[] membershipType = DataTableCacheGet.Singleton.CardArchiveMembershipTypesAll;
			// Controls from an earlier open are reused in place, and a new one is made only when
			// the index reaches the end of the list; for example, 4 stored types and 6 existing
			// controls reuse the first 4 controls and hide the other 2.
			for ( int index = 0; index < membershipType.Length; index++ ) {
				if ( index == membershipTypes.Count ) {
					membershipTypes.Add( new MembershipTypeControl( this ) );
				}
				membershipTypes[ index ].Visible = true;
				membershipTypes[ index ].Value = membershipType[ index ];
			}
			for ( int i = membershipType.Length; i < membershipTypes.Count; i++ ) {
				membershipTypes[ i ].Visible = false;
			}
			// Add then starts right after the loaded types, either at a spare hidden control or
			// with a new one.
			nextMembershipTypeToActivate = membershipType.Length;
		}

		private void AddMembershipType() {
			RedrawSmoothly( () => {
				if ( nextMembershipTypeToActivate == membershipTypes.Count ) {
					membershipTypes.Add( new MembershipTypeControl( this ) );
				}
				membershipTypes[ nextMembershipTypeToActivate ].Visible = true;
				nextMembershipTypeToActivate++;
			} );
		}

		protected override bool ExtraValidation() {
			bool isOK = base.ExtraValidation();
			if ( !MembershipTypeControl.ValidateControls( this ) ) {
				isOK = false;
			}
			return isOK;
		}

		/// <summary>
		/// Keeps rows that are visible and not standard, going by both the flag set when the row
		/// was loaded and a check on its current value; folded custom rows are still saved, because
		/// folding leaves Visible true.
		/// </summary>
		private MembershipTypeConfig[] MembershipTypesToSave() {
			List<MembershipTypeConfig> customTypes = new List<MembershipTypeConfig>();
			foreach ( MembershipTypeControl control in membershipTypes ) {
				if ( control.Visible && !control.IsStandard && !MembershipTypeHelper.IsStandardType( control.Value ) ) {
					customTypes.Add( control.Value );
				}
			}
			return customTypes.ToArray();
		}

		/// <summary>
		/// Only stored custom types are walked, so a newly added type produces no entry; the
		/// records for each type are looked up in the database every time this runs.
		/// </summary>
		private MembershipTypeChange[] MembershipTypesChange() {
			MembershipTypeConfig[] newTypes = MembershipTypesToSave();
			List<MembershipTypeChange> changes = new List<MembershipTypeChange>();
			foreach ( MembershipTypeConfig membershipTypeExisting in DataTableCacheGet.Singleton.CardArchiveMembershipTypesCustom ) {
				MembershipTypeConfig findMembershipType = Array.Find( newTypes, ( findMembershipType2 ) => findMembershipType2.Name == membershipTypeExisting.Name );
				changes.Add( new MembershipTypeChange( membershipTypeExisting, findMembershipType, CardArchive.FindAllByMembershipType( Application.Database, membershipTypeExisting ) ) );
			}
			return changes.ToArray();
		}

		public override MultipleQuestion[] SaveQuestions {
			get {
				List<MultipleQuestion> questions = new List<MultipleQuestion>( base.SaveQuestions );
				foreach ( MembershipTypeChange change in MembershipTypesChange() ) {
					// No question is asked for a change that touches no records, and Unchanged
					// entries add no question.
					if ( change.CardArchiveRecords.Length > 0 ) {
						switch ( change.Status ) {
							case MembershipTypeChange.ChangeStatus.Removed:
								questions.Add( new MultipleQuestion( CommonFunctions.FullDeleteQuestion( change.MembershipTypeExisting.Name + " has been removed. This will cause all existing records for that membership type to be deleted. Continue?" ) ) );
								break;
							case MembershipTypeChange.ChangeStatus.Changed:
								questions.Add( new MultipleQuestion( CommonFunctions.FullDeleteQuestion( change.MembershipTypeExisting.Name + " has had some of its settings changed. Existing records will be checked, and any found to be invalid will be deleted. Continue?" ) ) );
								break;
						}
					}
				}
				return questions.ToArray();
			}
		}

		public void Save() {
			RunTransactionShowErrorOrClose( ( DataTransaction transaction ) => {
				// The changes are worked out again here from the rows as they stand at save time,
				// rather than reused from SaveQuestions.
				foreach ( MembershipTypeChange change in MembershipTypesChange() ) {
					foreach ( CardArchive cardArchive in change.CardArchiveRecords ) {
						CardArchiveMembership cardArchiveMembership = cardArchive.GetCardArchiveMembership( change.MembershipTypeExisting );
						bool shouldDelete;
						switch ( change.Status ) {
							case MembershipTypeChange.ChangeStatus.Removed: shouldDelete = true; break;
							// For a changed type, only memberships whose number fails the new
							// settings are removed; the rest stay.
							case MembershipTypeChange.ChangeStatus.Changed: shouldDelete = !MembershipTypeHelper.Validate( change.MembershipTypeNew, cardArchiveMembership.MembershipNumber ); break;
							default: shouldDelete = false; break;
						}
						if ( shouldDelete ) {
							// A card in Hire status is deleted along with all its memberships; any
							// other card loses only the membership for this type.
							if ( cardArchive.Status == CardArchiveStatus.Hire ) {
								cardArchive.DeleteAndMemberships( transaction );
							}
							else {
								cardArchiveMembership.Delete( transaction );
							}
						}
					}
				}
				// The custom list is replaced and saved in the same transaction as the deletions
				// above.
				RalteRelBase.Singleton singleton = DataTableCacheGet.Singleton;
				singleton.CardArchiveMembershipTypesCustom = MembershipTypesToSave();
				singleton.Save( transaction );
			} );
		}
	}
}
