/*
 * Builds every file for a web export of event results. A single coordinator object holds the
 * shared settings, and each generated page adds itself to that coordinator's page list. Skin
 * stylesheets and logos are kept in a separate list of extra files. Pages are chained: the first
 * page created takes the index filename, and each later page gets a suffixed filename and a menu
 * link on that index. For a combined event, a home page can list the combined results and the
 * pages of each configured event up to and including the event in focus. Helpers convert
 * interim-result, leg and named-item settings to and from config objects, and build page meta tags
 * and titles.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.Constants;
using SkinLinks = GaldaVio.Base.SkinLinks;


namespace GaldaVio.SiTimingBase
{
	public partial class HTMLExport
	{
		public const string DefaultNothingToSeeMessage = "Results will be added here soon after the event has taken place.";
		private const string PhotosUrlBibNumberToken = "[[RaceNumber]]";
		/// <summary>
		/// This value is passed to every text render delegate through RenderTextToStream, so skin
		/// CSS is written without extra whitespace.
		/// </summary>
		private const bool AddWhiteSpace = false;
		private const int MaxNumberSearches = 5;

		private GaldaVio.Base.Application application;
		private bool stopSearchEngines;
		private SiTimingDatabase database;
		private LogMessageDelegate logMessage;
		private string baseUrlOverride;
		private GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportConfigSettingsAjax ajax;
		private bool finalForResults;
		/// <summary>
		/// Set only when results are not final (see the constructor); otherwise it stays null.
		/// </summary>
		private string eventNotStartedMessage;

		/// <summary>
		/// Picks the stylesheet name for an event. For example, an event with CombinedEventOrder 2
		/// inside a multi-event combined event gets "skin2.css", a lone event gets "skin.css", and
		/// the combined export gets "skincombinedevent.css".
		/// </summary>
		private static string SkinCssFilename(Event eventObj, bool combinedEvent)
		{
			if (combinedEvent)
				return "skincombinedevent.css";
			if (eventObj.CombinedEvent.IsSingleEvent)
				return "skin.css";
			else
				return "skin" + eventObj.CombinedEventOrder.ToString() + ".css";
		}

		/// <summary>
		/// Entry point that returns every file to publish for eventInFocus. Pages are created
		/// through CreateIndexOrNewFile, so creation order decides which page becomes the index.
		/// The result is collected from each page's FilesExported and then the extra skin files, so
		/// a page built here but not registered with the coordinator would be missing from the
		/// output.
		/// </summary>
		public static IHTMLFile[] CreateEventFiles(GaldaVio.Base.Application application, bool stopSearchEngines, string cssBaseUrlOverride, Event eventInFocus, string indexFilenameNoPath,
			LogMessageDelegate logMessage,
			GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportConfig config)
		{

			HTMLExport coordinator = new HTMLExport(application, stopSearchEngines, eventInFocus.Database, logMessage, cssBaseUrlOverride, config.Settings.Ajax, eventInFocus.FinalForResults, config.Settings.EventNotStartedMessage);

			// A lone event gets the plain skin, while a member of a combined event gets the
			// combined-event skin at this point. Each exported member event also gets its own skin
			// later, in the loop.
			if (eventInFocus.CombinedEvent.IsSingleEvent)
				AddSkinsFiles(coordinator, eventInFocus, false);
			else
				AddSkinsFiles(coordinator, eventInFocus, true);

			HTMLFile indexFile = null;
			GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo linkToIndex = null;

			if (eventInFocus.CombinedEvent.IsSingleEvent)
			{
				// The combined export runs first. If it yields a page, that page takes
				// indexFilenameNoPath and the event page becomes a suffixed file, for example
				// "index.html" and "index_event.html".
				if (config.HTMLExportCombinedEvent != null)
				{
					CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, null, "combined", "Overall Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
					{
						return ExportCombinedEvent(coordinator, eventInFocus, filenameNoPath, backTo, config.HTMLExportCombinedEvent);
					});
				}
				
				// Only the first event config is used for a lone event; any further entries in the
				// array are ignored on this path.
				if ((config.HTMLExportEvent != null) && (config.HTMLExportEvent.Length > 0))
				{
					CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, null, "event", "Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
					{
						return ExportEvent(coordinator, eventInFocus, filenameNoPath, backTo, config.HTMLExportEvent[0]);
					});
				}
			}
			else
			{
				HTMLFile combinedIndexFile = null;
				GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo linkToCombinedIndex = null;
				int numExports = 0;
				if (config.HTMLExportCombinedEvent != null)
					numExports++;
				if (config.HTMLExportEvent != null)
					numExports += config.HTMLExportEvent.Length;

				// With more than one export, a separate home page takes the index filename, and
				// every export becomes a suffixed page linked from it with a "Home" back link.
				// With one export or none, the first page created takes the index filename itself.
				if (numExports > 1)
				{
					combinedIndexFile = new HTMLFileEvent(coordinator, eventInFocus, indexFilenameNoPath, true, null, HtmlPageTitleCreator.Create(eventInFocus, true), CreateMetaTags(eventInFocus, true));
					combinedIndexFile.AddLinks(config.Settings.HTMLExportLinkTo);
					linkToCombinedIndex = CreateLink("Home", indexFilenameNoPath);
				}

				if (config.HTMLExportCombinedEvent != null)
				{
					CreateIndexOrNewFile(ref combinedIndexFile, ref linkToCombinedIndex, indexFilenameNoPath, null, "combined", "Overall Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
					{
						return ExportCombinedEvent(coordinator, eventInFocus, filenameNoPath, backTo, config.HTMLExportCombinedEvent);
					});
				}

				// Becomes true only after the focused event has been handled. Events after it in
				// the combined event's order therefore get no config and are not exported.
				bool passedSelectedEvent = false;
				foreach (Event eventObj in eventInFocus.CombinedEvent.Events)
				{
					GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportEvent eventConfig = null;
					if ((!passedSelectedEvent) && (config.HTMLExportEvent != null))
					{
						foreach (GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportEvent configDic in config.HTMLExportEvent)
						{
							// Event configs are matched by CombinedEventOrder; the first matching
							// entry wins.
							if (configDic.CombinedEventOrder == eventObj.CombinedEventOrder)
							{
								eventConfig = configDic;
								break;
							}
						}
					}
					if (eventConfig != null)
					{
						AddSkinsFiles(coordinator, eventObj, false);

						string titleForMenu;
						if (!String.IsNullOrEmpty(eventObj.Config.EventTitleShortForCombinedResults))
						{
							titleForMenu = eventObj.Config.EventTitleShortForCombinedResults;
						}
						else
						{
							titleForMenu = eventObj.Name;
							// The date is appended only when the combined event spans more than
							// one date, so menu entries for events on different days can be told
							// apart.
							if (Event.DateRange(eventObj.CombinedEvent.Events).Length > 1)
								titleForMenu = titleForMenu + " (" + eventObj.Date.ToSmartString() + ")";
						}

						// The suffix includes the event order, so the pages for event 1 and event
						// 2 become, for example, "index_event1.html" and "index_event2.html".
						CreateIndexOrNewFile(ref combinedIndexFile, ref linkToCombinedIndex, indexFilenameNoPath, null, "event" + eventObj.CombinedEventOrder.ToString(), titleForMenu, delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
						{
							return ExportEvent(coordinator, eventObj, filenameNoPath, backTo, eventConfig);
						});
					}
					if (eventObj == eventInFocus)
						passedSelectedEvent = true;
				}
			}

			// Each page can contribute several files through FilesExported. The extra skin files
			// are appended after all of them.
			List<IHTMLFile> files = new List<IHTMLFile>();
			foreach (HTMLFile file in coordinator.files)
				files.AddRange(file.FilesExported);
			files.AddRange(coordinator.extraFiles);

			return files.ToArray();
		}

		private static string GetSkinCss(Event eventObj, bool combinedEvent)
		{
			return eventObj.GetHtmlSkinText(combinedEvent ? HtmlSkinTextType.CSSCombinedEvent : HtmlSkinTextType.CSS);
		}

		/// <summary>
		/// Adds an event's skin CSS and skin logos to the coordinator's extra files. Because
		/// several events of a combined export share one output folder, logos are merged by
		/// filename.
		/// </summary>
		private static void AddSkinsFiles(HTMLExport coordinator, Event eventObj, bool combinedEvent)
		{

			// A CSS file is added only when the skin has CSS text. The text is read again at
			// render time inside the delegate, not captured here.
			if (!String.IsNullOrEmpty(GetSkinCss(eventObj, combinedEvent)))
			{
				coordinator.extraFiles.Add(new OtherTextFile(SkinCssFilename(eventObj, combinedEvent), "text/css", delegate(TextWriter textWriter, bool addWhiteSpace)
				{
					textWriter.Write(GetSkinCss(eventObj, combinedEvent));
				}));
			}
			foreach (EventLogo logo in EventLogo.GetAllLogos(eventObj))
			{
				if (logo.Type == EventLogo.LogoType.HtmlSkin)
				{
					// Non-combined exports take only logos with no specific use; combined exports
					// take only logos marked for the combined event.
					if (((!combinedEvent) && (logo.SpecificUse == null)) ||
						((combinedEvent) && ((logo.SpecificUse != null) && (logo.SpecificUse == EventLogo.LogoSpecificUse.CombinedEvent))))
					{
						// A filename already present is not added twice. If the existing file is
						// not a logo, or is a logo with a different image, a message is logged and
						// the first file is kept.
						bool foundInExtraFiles = false;
						foreach (IHTMLFile extraFile in coordinator.extraFiles)
						{
							if (extraFile.FilenameNoPath == logo.FilenameNoPath)
							{
								foundInExtraFiles = true;
								if (!(extraFile is EventLogo) || !logo.ImageSameAs(extraFile as EventLogo))
									coordinator.logMessage(logo.FilenameNoPath + " exists more than once in the Skin but the images are different.");
							}
						}
						if (!foundInExtraFiles)
						{
							coordinator.extraFiles.Add(logo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates or overwrites the file named FilenameNoPath inside folder and lets the file
		/// render itself into the stream.
		/// </summary>
		public static void Save(IHTMLFile file, string folder)
		{
			using (Stream fs = File.Create(folder + Path.DirectorySeparatorChar + file.FilenameNoPath))
			{
				file.Render(fs);
			}
		}

		/// <summary>
		/// Text file whose content is produced by a delegate when it is rendered, not stored up
		/// front.
		/// </summary>
		private class OtherTextFile : IHTMLFile
		{
			private string filename;
			private string contentType;
			private RenderDelegate renderDelegate;

			public OtherTextFile(string filename, string contentType, RenderDelegate renderDelegate)
			{
				this.filename = filename;
				this.contentType = contentType;
				this.renderDelegate = renderDelegate;
			}

			public string FilenameNoPath { get { return filename; } }
			public string ContentType { get { return contentType; } }

			public void Render(Stream stream)
			{
				RenderTextToStream(stream, renderDelegate);
			}
		}

		/// <summary>
		/// Wraps the stream in a UTF-8 StreamWriter. Disposing the writer flushes it and, by
		/// StreamWriter's default, also closes the target stream.
		/// </summary>
		private static void RenderTextToStream(Stream stream, RenderDelegate render)
		{
			using (TextWriter tw = new StreamWriter(stream, Encoding.UTF8))
			{
				render(tw, AddWhiteSpace);
			}
		}

		/// <summary>
		/// PDF file backed by a memory stream that is filled by a print job.
		/// </summary>
		private class PrintJobPdf : IHTMLFile
		{
			private string filename;
			private MemoryStream pdf;
			private PrintJobBase printJob;

			public PrintJobPdf(string filename, MemoryStream pdf, PrintJobBase printJob)
			{
				this.filename = filename;
				this.pdf = pdf;
				this.printJob = printJob;
			}

			public string FilenameNoPath { get { return filename; } }
			public string ContentType { get { return "application/pdf"; } }

			/// <summary>
			/// The print job runs on each render. The memory stream is then rewound to position
			/// zero so the whole PDF is copied from the start.
			/// </summary>
			public void Render(Stream stream)
			{
				printJob.Print();
				pdf.Position = 0;
				pdf.CopyTo(stream);
			}
		}

		/// <summary>
		/// Converts stored interim-result settings into runtime settings and returns null when no
		/// config is given. The control master is looked up by published code. If no control
		/// matches, the visit stays null and the settings are built without one.
		/// </summary>
		public static InterimResultSettings InterimResultSelectionValueFromConfig(HTMLExportConfig.HTMLExportEventSettingsInterimResults configInterimResults, Event eventObj)
		{
			InterimResultSettings value = null;
			if (configInterimResults != null)
			{
				ControlMasterInterimResultVisit controlMasterInterimResultVisit = null;
				if (configInterimResults.ControlMasterInterimResultVisit != null)
				{
					foreach (ControlMaster cM in eventObj.ControlMasters)
					{
						if (cM.PublishedCode == configInterimResults.ControlMasterInterimResultVisit.PublishedCode)
						{
							controlMasterInterimResultVisit = new ControlMasterInterimResultVisit(cM, configInterimResults.ControlMasterInterimResultVisit.IsFinish, configInterimResults.ControlMasterInterimResultVisit.VisitNumber);
							break;
						}
					}
				}

				value = new InterimResultSettings(controlMasterInterimResultVisit, configInterimResults.Validated);
			}
			return value;
		}

		/// <summary>
		/// Reverse of InterimResultSelectionValueFromConfig. When the settings are the latest
		/// result, no control master visit is written, so reading the config back yields a null
		/// visit.
		/// </summary>
		public static HTMLExportConfig.HTMLExportEventSettingsInterimResults InterimResultSelectionValueToConfig(InterimResultSettings value)
		{
			HTMLExportConfig.HTMLExportEventSettingsInterimResults ret = null;
			
			if (value != null)
			{
				ret = new HTMLExportConfig.HTMLExportEventSettingsInterimResults();
				ret.Validated = value.Validated;

				if (!value.IsLatest)
				{
					ret.ControlMasterInterimResultVisit = new HTMLExportConfig.HTMLExportEventSettingsInterimResultsControlMasterInterimResultVisit();
					ret.ControlMasterInterimResultVisit.PublishedCode = value.ControlMasterInterimResultVisit.ControlMaster.PublishedCode;
					ret.ControlMasterInterimResultVisit.IsFinish = value.ControlMasterInterimResultVisit.IsFinish;
					ret.ControlMasterInterimResultVisit.VisitNumber = value.ControlMasterInterimResultVisit.VisitNumber;
				}
			}

			return ret;
		}

		/// <summary>
		/// Splits the configured control masters into the from and to sides of a leg by their IsTo
		/// flag, keeping the order of the config array.
		/// </summary>
		public static LegTimeHelper.Leg LegFromConfig(HTMLExportConfig.HTMLExportEventSingleLegTimeControlMaster[] config)
		{
			List<string> from = new List<string>();
			List<string> to = new List<string>();
			foreach (HTMLExportConfig.HTMLExportEventSingleLegTimeControlMaster controlMaster in config)
			{
				if (controlMaster.IsTo)
				{
					to.Add(controlMaster.PublishedCode);
				}
				else
				{
					from.Add(controlMaster.PublishedCode);
				}
			}
			return new LegTimeHelper.Leg(from.ToArray(), to.ToArray());
		}

		/// <summary>
		/// Stores only each item's name. An empty input gives null rather than an empty array.
		/// </summary>
		public static HTMLExportConfig.HTMLExportNamedItem[] NamedItemsToConfig(INamedItem[] selectedItems)
		{
			List<HTMLExportConfig.HTMLExportNamedItem> ret = new List<HTMLExportConfig.HTMLExportNamedItem>();
			foreach (INamedItem item in selectedItems)
			{
				HTMLExportConfig.HTMLExportNamedItem add = new HTMLExportConfig.HTMLExportNamedItem();
				add.Name = item.Name;
				ret.Add(add);
			}
			if (ret.Count > 0)
				return ret.ToArray();
			else
				return null;
		}

		private static HTMLExportConfig.HTMLExportLinkTo CreateLink(string name, string url)
		{
			return new HTMLExportConfig.HTMLExportLinkTo() { Name = name, URL = url, Export = true};
		}

		/// <summary>
		/// For example, "results.html" with table 3 gives "results.html?table=3".
		/// </summary>
		private static string CreateBreakdownURL(string filenameNoPath, int tableNumber)
		{
			return filenameNoPath + "?table=" + tableNumber.ToString();
		}

		/// <summary>
		/// Builds the meta tags for an exported page. The event ID always comes from the combined
		/// event, even for a single-event page. finalOverride, when given, replaces the event's
		/// FinalForResults in the page status.
		/// </summary>
		private static Dictionary<OnlineResultsMetaTag, string> CreateMetaTags(Event eventObj, bool isCombinedEventExport = false, bool? finalOverride = null)
		{
			Dictionary<OnlineResultsMetaTag, string> metaTags = new Dictionary<OnlineResultsMetaTag, string>();
			metaTags.Add(OnlineResultsMetaTag.EventID, eventObj.CombinedEvent.ID.ToString());
			if (isCombinedEventExport)
			{
				metaTags.Add(OnlineResultsMetaTag.EventName, eventObj.CombinedEvent.Name);
				Date[] daterange = Event.DateRange(eventObj.CombinedEvent.Events);
				// With no dates in the range, no date tags are added. A to-date is added only when
				// the range has more than one date, taken from its last element.
				if (daterange.Length > 0)
				{
					metaTags.Add(OnlineResultsMetaTag.EventDate, RalteRelToAdminConstants.OnlineResultsMetaTagEventDateFormat(daterange[0]));
					if (daterange.Length > 1)
						metaTags.Add(OnlineResultsMetaTag.EventDateTo, RalteRelToAdminConstants.OnlineResultsMetaTagEventDateFormat(daterange[daterange.Length - 1]));
				}
			}
			else
			{
				metaTags.Add(OnlineResultsMetaTag.EventName, eventObj.Name);
				metaTags.Add(OnlineResultsMetaTag.EventDate, RalteRelToAdminConstants.OnlineResultsMetaTagEventDateFormat(eventObj.Date));
			}

			metaTags.Add(OnlineResultsMetaTag.PageStatus, ((finalOverride.HasValue ? finalOverride.Value : eventObj.FinalForResults) ? OnlineResultsPageStatus.Final : OnlineResultsPageStatus.Provisional).ToString());
			
			// The hidden flag always comes from the combined event's setting.
			metaTags.Add(OnlineResultsMetaTag.Hidden, (eventObj.CombinedEvent.OnlineResultsHideEvent).ToString());

			return metaTags;
		}

		/// <summary>
		/// Builds the combined-event results page and the series page when each is configured and
		/// possible. The first one created becomes the index. If neither is created, a plain event
		/// page takes the index name so that the caller still gets a page.
		/// </summary>
		private static HTMLFile ExportCombinedEvent(
			HTMLExport coordinator, 
			Event eventInFocus, 
			string indexFilenameNoPath, 
			HTMLExportConfig.HTMLExportLinkTo indexBackToPage, 
			HTMLExportConfig.HTMLExportCombinedEvent configCombinedEvent)
		{
			HTMLFile indexFile = null;
			GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo linkToIndex = null;

			if (configCombinedEvent.Settings.HTMLExportResultSettings != null)
			{
				CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "results", "Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
				{
					return new HTMLFileCombinedEventResults(coordinator, eventInFocus, filenameNoPath, backTo, configCombinedEvent.Settings, configCombinedEvent.Classes, configCombinedEvent.Courses);
				});
			}
			if ((configCombinedEvent.HTMLExportSeries != null) && (eventInFocus.CanDoSeriesResults))
			{
				CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "seriesresults", "Series Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
				{
					return new HTMLFileSeriesResults(coordinator, eventInFocus, filenameNoPath, true, backTo, configCombinedEvent.HTMLExportSeries);
				});
			}
			
			if (indexFile == null)
				indexFile = new HTMLFileEvent(coordinator, eventInFocus, indexFilenameNoPath, true, indexBackToPage, HtmlPageTitleCreator.Create(eventInFocus, true), CreateMetaTags(eventInFocus, true));
			// Links from the combined settings are added to whichever page ended up as the index.
			indexFile.AddLinks(configCombinedEvent.Settings.HTMLExportLinkTo);

			return indexFile;
		}

		/// <summary>
		/// Builds the pages of one event in a fixed order: inter-club results when they have
		/// priority, relay results, results, inter-club results when they do not have priority,
		/// series results, leg times, and start times. The first page created becomes the index, so
		/// this order decides which page readers land on.
		/// </summary>
		private static HTMLFile ExportEvent(
			HTMLExport coordinator,
			Event eventObj,
			string indexFilenameNoPath,
			HTMLExportConfig.HTMLExportLinkTo indexBackToPage,
			HTMLExportConfig.HTMLExportEvent configEvent)
		{
			HTMLFile indexFile = null;
			GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo linkToIndex = null;

			bool isClubResultMerged = false;
			// Without an inter-club config, inter-club results do not have priority and are placed
			// after the main results.
			if (eventObj.InterClubConfig != null)
				isClubResultMerged = eventObj.InterClubConfig.ResultsPriority;

			if (eventObj.CombinedEvent.ClubType != null && configEvent.InterClub != null)
			{
				if (isClubResultMerged)
				{
					CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "clubresults", eventObj.CombinedEvent.ClubType.Label + " Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
					{
						return new HTMLFileInterClubResults(coordinator, eventObj, filenameNoPath, backTo, configEvent.InterClub);
					});
				}
			}

			if (eventObj.IsRelay)
			{
				if (configEvent.RelayClasses != null && configEvent.RelayClasses.Length > 0)
				{
					CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "relayresults", "Relay Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
					{
						return new HTMLFileRelayResults(coordinator, eventObj, filenameNoPath, backTo, configEvent.Settings.RelayInterim, configEvent.Settings.RelayClassSettings, configEvent.RelayClasses);
					});
				}
			}
			
			if (configEvent.Settings.HTMLExportResultSettings != null)
			{
				CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "results", HTMLFileEventResults.PageContentsName(eventObj), delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
				{
					return new HTMLFileEventResults(coordinator, eventObj, filenameNoPath, backTo, configEvent.Settings, configEvent.Classes, configEvent.Courses);
				});
			}

			if (eventObj.CombinedEvent.ClubType != null && configEvent.InterClub != null)
			{
				if (!isClubResultMerged)
				{
					CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "clubresults", eventObj.CombinedEvent.ClubType.Label + " Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
					{
						return new HTMLFileInterClubResults(coordinator, eventObj, filenameNoPath, backTo, configEvent.InterClub);
					});
				}
			}

			if ((configEvent.HTMLExportSeries != null) && (eventObj.CanDoSeriesResults))
			{
				CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "seriesresults", "Series Results", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
				{
					return new HTMLFileSeriesResults(coordinator, eventObj, filenameNoPath, false, backTo, configEvent.HTMLExportSeries);
				});
			}

			if (configEvent.SingleLegTime != null)
			{
				CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "legtimes", "Leg Times", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
				{
					return new HTMLFileSingleLegTimes(coordinator, eventObj, filenameNoPath, backTo, configEvent.SingleLegTime);
				});
			}

			if (configEvent.Settings.StartTimes)
			{
				CreateIndexOrNewFile(ref indexFile, ref linkToIndex, indexFilenameNoPath, indexBackToPage, "starttimes", "Start Times", delegate(string filenameNoPath, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportLinkTo backTo)
				{
					return new HTMLFileStartList(coordinator, eventObj, filenameNoPath, backTo, configEvent.Classes, configEvent.Courses);
				});
			}

			// Falls back to a plain event page when no configured page was produced. The
			// configured links are then added to the index either way.
			if (indexFile == null)
				indexFile = new HTMLFileEvent(coordinator, eventObj, indexFilenameNoPath, false, indexBackToPage, HtmlPageTitleCreator.Create(eventObj), CreateMetaTags(eventObj));
			indexFile.AddLinks(configEvent.Settings.HTMLExportLinkTo); 

			return indexFile;
		}

		/// <summary>
		/// Creates one page through createDelegate and attaches it to the current index. When there
		/// is no index yet, the page takes indexFilenameNoPath, gets linkToAddToIndex as its back
		/// link, and becomes the index. Otherwise it is named from the index filename, for example
		/// "index.html" with suffix "results" gives "index_results.html", gets a back link to the
		/// index, and is added to the index's menu under titleForMenu.
		/// </summary>
		private static void CreateIndexOrNewFile(ref HTMLFile indexFile, ref HTMLExportConfig.HTMLExportLinkTo linkToIndex, string indexFilenameNoPath, HTMLExportConfig.HTMLExportLinkTo linkToAddToIndex, string fileSuffix, string titleForMenu, HTMLFileCreationDelegate createDelegate)
		{
			string newFilenameNoPath;
			HTMLExportConfig.HTMLExportLinkTo newBackTo;
			if (indexFile == null)
			{
				newFilenameNoPath = indexFilenameNoPath;
				newBackTo = linkToAddToIndex;
			}
			else
			{
				newFilenameNoPath = Path.GetFileNameWithoutExtension(indexFilenameNoPath) + "_" + fileSuffix + ".html";
				newBackTo = linkToIndex;
			}
			HTMLFile file = createDelegate(newFilenameNoPath, newBackTo);
			// A null page is skipped. The index stays unset, so the next page created takes the
			// index filename instead.
			if (file != null)
			{
				if (indexFile == null)
				{
					indexFile = file;
					// The stored back link always points at the index filename under the first
					// page's menu title, and later pages reuse it.
					linkToIndex = CreateLink(titleForMenu, indexFilenameNoPath); ;
				}
				else
				{
					indexFile.AddOtherResultsFileLink(file, titleForMenu);
				}
			}
		}

		/// <summary>
		/// Left null when Ajax auto-refresh is configured; otherwise set to the construction time
		/// in the constructor.
		/// </summary>
		private DateTime? timeExported = null;
		/// <summary>
		/// Every page adds itself here from the HTMLFile constructor; CreateEventFiles reads this
		/// list to collect the output.
		/// </summary>
		private List<HTMLFile> files = new List<HTMLFile>();
		/// <summary>
		/// Non-page files such as skin CSS and logos, de-duplicated by filename in AddSkinsFiles.
		/// </summary>
		private List<IHTMLFile> extraFiles = new List<IHTMLFile>();
		private HTMLExport(GaldaVio.Base.Application application, bool stopSearchEngines, SiTimingDatabase database, LogMessageDelegate logMessage, string baseUrlOverride, GaldaVio.SiTimingBase.HTMLExportConfig.HTMLExportConfigSettingsAjax ajax, bool finalForResults, string eventNotStartedMessage)
		{
			this.application = application;
			this.stopSearchEngines = stopSearchEngines;
			this.database = database;
			this.logMessage = logMessage;
			this.baseUrlOverride = baseUrlOverride;
			this.ajax = ajax;
			this.finalForResults = finalForResults;
			if (!finalForResults)
				this.eventNotStartedMessage = eventNotStartedMessage;

			timeExported = null;
			if (ajax == null || ajax.AutoRefreshSeconds == null)
			{
				timeExported = DateTime.Now;
			}
		}

		/// <summary>
		/// Builds page titles from up to three parts: the event or combined-event name, a second
		/// line, and a page name prefixed with "Provisional" when results are not final.
		/// </summary>
		private static class HtmlPageTitleCreator
		{
			public static HtmlPageTitle Create(Event eventObj, bool isCombinedEventExport = false)
			{
				return Create(null, eventObj, isCombinedEventExport, null);
			}

			public static HtmlPageTitle Create(string pageContentsName, Event eventObj, bool isCombinedEventExport = false, bool? finalOverride = null)
			{
				string firstTitle;
				string secondTitle;
				if (isCombinedEventExport)
				{
					firstTitle = eventObj.CombinedEvent.Name;
					// A configured second title wins; otherwise the combined event's dates are
					// joined with " to ", so a single-date event shows one date.
					if (!String.IsNullOrEmpty(eventObj.Config.CombinedEventSecondTitle))
						secondTitle = eventObj.Config.CombinedEventSecondTitle;
					else
						secondTitle = CommonFunctions.GenericJoin<Date>(" to ", Event.DateRange(eventObj.CombinedEvent.Events), delegate(Date date)
						{
							return HTMLFileBase.DateFormatHtml(date);
						});
				}
				else
				{
					firstTitle = eventObj.Name;
					if (!String.IsNullOrEmpty(eventObj.Config.EventSecondTitle))
						secondTitle = eventObj.Config.EventSecondTitle;
					else
						secondTitle = HTMLFileBase.DateFormatHtml(eventObj.Date);
				}
				return new HtmlPageTitle(firstTitle, secondTitle, CreateThirdTitle(pageContentsName, finalOverride.HasValue ? finalOverride.Value : eventObj.FinalForResults));
			}

			public static HtmlPageTitle Create(string pageContentsName, string eventName, Date? eventDate, bool final)
			{
				return new HtmlPageTitle(eventName, eventDate.HasValue ? HTMLFileBase.DateFormatHtml(eventDate.Value) : null, CreateThirdTitle(pageContentsName, final));
			}

			/// <summary>
			/// A null or empty page name gives no third title. Otherwise, for example, "Results"
			/// becomes "Provisional Results" unless final is true.
			/// </summary>
			private static string CreateThirdTitle(string pageContentsName, bool final)
			{
				if (String.IsNullOrEmpty(pageContentsName))
					return null;
				if (final)
					return pageContentsName;
				return "Provisional " + pageContentsName;
			}
		}

		abstract partial class HTMLFile : HTMLFileBaseWithOnlineResultsMetaTags, IHTMLFile
		{
			protected HTMLExport coordinator;
			protected string filenameNoPath;
			private string skinCSSFile;
			private SkinLinks.SkinLink[] skinLinks;
			private HtmlPageTitle title;
			private Dictionary<OnlineResultsMetaTag, string> metaTags;
			private List<HTMLFileTable> tables = new List<HTMLFileTable>();

			private Comparison<HTMLFileTable> compareTableForMenu;

			private List<DetailsSetInfo> detailsSets = new List<DetailsSetInfo>();
			private List<SearchType> searchTypes = new List<SearchType>();
			private List<HTMLExportConfig.HTMLExportLinkTo> links = new List<HTMLExportConfig.HTMLExportLinkTo>();

			private bool gotAnyRows;

			/// <summary>
			/// Base constructor for every exported page. It registers the page in the coordinator's
			/// files list, which is the only way a page reaches the output of CreateEventFiles.
			/// </summary>
			public HTMLFile(HTMLExport coordinator, string filenameNoPath, string skinCSSFile, SkinLinks.SkinLink[] skinLinks, HTMLExportConfig.HTMLExportLinkTo backToPage, HtmlPageTitle title, Dictionary<OnlineResultsMetaTag, string> metaTags)
				:base(coordinator.application)
			{
				this.coordinator = coordinator;
				this.filenameNoPath = filenameNoPath;
				this.skinCSSFile = skinCSSFile;
				this.skinLinks = skinLinks;
				this.title = title;
				this.metaTags = metaTags;
				coordinator.files.Add(this);

				// When a back link is given, it becomes the page's first link, ahead of any links
				// added later.
				if (backToPage != null)
				{
					this.links.Add(backToPage);
				}
			}

			/// <summary>
			/// Every page follows the one stopSearchEngines value given to the coordinator.
			/// </summary>
			protected override bool StopSearchEngines
			{
				get { return coordinator.stopSearchEngines; }
			}
		}
	}
}
