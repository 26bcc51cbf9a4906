/*
 * Turns an event's certificate layout into printable pages for a print job that goes either to a
 * printer or to a PDF stream. Derived printers call GetPrintJobParameters, which checks the
 * layout, then construct the job with their results and call Print. CreatePages, an override of
 * the print job, builds one page per result in array order. CreatePage asks the overridable
 * GetItemText for each atom of each layout item, so derived classes supply result-specific text
 * and fall back to the event name, date and free text handled here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class PrintCertificateBase<T> : PrintJobBase
	{
		protected readonly Event eventObj;
		T[] results;

		/// <summary>
		/// Throws InvalidOperationException when the layout or its item list is null; later steps
		/// dereference both without further checks.
		/// </summary>
		protected static void CheckConfig(Event eventObj)
		{
			if(eventObj.CertificateLayout == null || eventObj.CertificateLayout.CertificateItem == null)
				throw new InvalidOperationException("Cannot retrieve certificate layout, probably incorrect format.");
		}

		protected static PrintJobParameters GetPrintJobParameters(Application application, ConnectionString printer, Stream pdfStream, string jobNameExtension, Event eventObj)
		{
			CheckConfig(eventObj);

			// A null printer selects PDF output to pdfStream; otherwise the job is named
			// "Certificate " plus jobNameExtension. Orientation follows the layout's Landscape
			// flag in both cases.
			if(printer == null)
			{
				// Print to PDF
				return PrintJobParameters.CreateForPdfStream(application, pdfStream, eventObj.CertificateLayout.Landscape);
			}
			else
			{
				return new PrintJobParameters(printer, "Certificate " + jobNameExtension,
					eventObj.CertificateLayout.Landscape ? PrintOrientation.Landscape : PrintOrientation.Default);
			}
		}

		protected PrintCertificateBase(Application application, PrintJobParameters printJobParameters, Event eventObj, T[] results)
			: base(application, printJobParameters)
		{
			this.eventObj = eventObj;
			this.results = results;
		}

		protected override Item[][][] CreatePages()
		{
			List<Item[][]> pages = new List<Item[][]>();
			foreach(T result in results)
			{
				pages.Add(CreatePage(result));
			}
			return pages.ToArray();
		}

		/// <summary>
		/// Builds one page as a list of item groups: an optional background image, optional
		/// alignment boxes, then one text item for each layout item that yields text.
		/// </summary>
		Item[][] CreatePage(T result)
		{
			List<Item[]> items = new List<Item[]>();

			Image background = eventObj.CertificateBackground;
			if(background != null)
				items.Add(Item.CreateBackgroundImage(background));

			float multiple;
			// OldStyleXY scales coordinates so that 1000 units span the page width. For example,
			// PageWidth 850 gives multiple 0.85, so X 500 lands at 425. Other layouts use a fixed
			// scale factor.
			if(eventObj.CertificateLayout.OldStyleXY)
				multiple = PageWidth / 1000.0f;
			else
				multiple = 3.9370077f;

			// Two half-page boxes are shifted by the layout's X/Y adjustment, so a test print
			// shows where the left and right halves fall.
			if(DrawAlignmentBoxes)
			{
				items.Add(new[] {
					Item.CreateBoxAt(
						(int)Math.Round(eventObj.CertificateLayout.XAdjust * multiple),
						(int)Math.Round(eventObj.CertificateLayout.YAdjust * multiple),
						PageWidth / 2, PageHeight),
					Item.CreateBoxAt(
						(int)Math.Round(eventObj.CertificateLayout.XAdjust * multiple) + (PageWidth / 2),
						(int)Math.Round(eventObj.CertificateLayout.YAdjust * multiple),
						PageWidth / 2, PageHeight)
				});
			}

			foreach(CertificateLayout.CertificateItem item in eventObj.CertificateLayout.CertificateItem)
			{
				List<string> itemText = new List<string>();

				foreach(object itemAtom in item.Items)
				{
					string atom = GetItemText(result, itemAtom);
					// Null or empty atoms are dropped, and an item with no atoms left is omitted
					// entirely, labels included.
					if(!string.IsNullOrEmpty(atom))
						itemText.Add(atom);
				}

				if(itemText.Count > 0)
				{
					string text = string.Join(" ", itemText.ToArray());
					if(!string.IsNullOrEmpty(item.PreLabel))
						text = item.PreLabel + " " + text;
					if(!string.IsNullOrEmpty(item.PostLabel))
						text = text + " " + item.PostLabel;

					int x;
					// New-style X is measured from the page's horizontal centre and old-style X
					// from the left edge. The layout adjustment is added before scaling in both
					// cases.
					if(eventObj.CertificateLayout.OldStyleXY)
						x = (int)Math.Round(((eventObj.CertificateLayout.XAdjust + item.X) * multiple));
					else
						x = PageWidth / 2
							+ (int)Math.Round(((eventObj.CertificateLayout.XAdjust + item.X) * multiple));
					int y = (int)Math.Round(((eventObj.CertificateLayout.YAdjust + item.Y) * multiple));

					FontStyle fontStyle = FontStyle.Regular;
					if(item.Bold)
						fontStyle |= FontStyle.Bold;
					if(item.Italic)
						fontStyle |= FontStyle.Italic;

					items.Add(new[] {
						Item.CreateTextAt(new Font(item.Font, (float)item.Size, fontStyle),
							text, item.Align, x, y)
					});
				}
			}

			return items.ToArray();
		}

		protected virtual bool DrawAlignmentBoxes
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Any item type not handled here gives null, which CreatePage skips.
		/// </summary>
		protected virtual string GetItemText(T result, object item)
		{
			if(item is CertificateLayout.CertificateItemEventName)
			{
				if((item as CertificateLayout.CertificateItemEventName).IsCombinedEventName)
					return eventObj.CombinedEvent.Name;
				else
					return eventObj.Name;
			}
			if(item is CertificateLayout.CertificateItemEventDate)
			{
				CertificateLayout.CertificateItemEventDate eventDate = item as CertificateLayout.CertificateItemEventDate;
				return (eventObj.Date.ToString(eventDate.Format));
			}
			if(item is CertificateLayout.CertificateItemFreeText)
				return (item as CertificateLayout.CertificateItemFreeText).Text;
			return null;
		}

		/// <summary>
		/// An unlisted position type adds nothing. No details give an empty string, which
		/// CreatePage leaves off the page.
		/// </summary>
		protected string PositionText(CertificateLayout.CertificateItemPosition itemAs, CurrentPositionDetails.PositionDetail[] positionDetails)
		{
			List<string> positions = new List<string>();
			foreach(CurrentPositionDetails.PositionDetail positionDetail in positionDetails)
			{
				switch(itemAs.Type)
				{
					case CertificateLayout.CertificateItemPositionType.Simple:
						positions.Add(positionDetail.Position.ToString(true));
						break;

					case CertificateLayout.CertificateItemPositionType.Smart:
						positions.Add(positionDetail.Position.ToString(false));
						break;

					case CertificateLayout.CertificateItemPositionType.ShortText:
						positions.Add(positionDetail.Position.ToString(false) + positionDetail.PositionTypeLabel(true));
						break;

					case CertificateLayout.CertificateItemPositionType.FullText:
						positions.Add(positionDetail.Position.ToString(false) + positionDetail.PositionTypeLabel(false));
						break;
				}
			}
			return string.Join(", ", positions.ToArray());
		}
	}
}
