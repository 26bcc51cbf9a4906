/*
 * Prints a certificate for one entrant at a time on top of PrintManualViewBase. The view is hidden
 * when the event has no certificate layout. It refuses disqualified entrants with a red message,
 * adds a yes/no confirmation to the base questions, and hands the actual printing to
 * PrintCertificateEvent.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class PrintCertificateManualView : PrintManualViewBase
	{
		public PrintCertificateManualView(SiTiming application, View parentView) : base(application, parentView)
		{
		}

		public override String GetName ()
		{
			return "Certificate Print by Number";
		}

		protected override bool CanShowView()
		{
			bool result = base.CanShowView();
			if(DataTableCacheGet.Event.CertificateLayout == null)
			{
				result = false;
			}
			return result;
		}

		protected override string DefaultPrinterIniFileSetting
		{
			get
			{
				// This is the key under which the default certificate printer is stored in the ini
				// file.
				return "CertificatePrinter";
			}
		}

		protected override string WhatYouGet
		{
			get
			{
				return "certificate";
			}
		}

		protected override bool CanPrint(EntryEvent entry)
		{
			bool result = base.CanPrint(entry);
			// A disqualified result blocks printing even when the base checks pass, and the
			// message shows the entrant's bib number.
			if(entry.Result.Disq)
			{
				ShowMessage(entry.BibNumberForDisplay(true).Number + " did not complete the course.", Color.Red);
				result = false;
			}
			return result;
		}

		protected override MultipleQuestion[] PrintQuestions(EntryEvent entry)
		{
			// The certificate question is placed after whatever questions the base class asks.
			return new List<MultipleQuestion>(base.PrintQuestions(entry)){new MultipleQuestion("Print certificate for " + entry.Entry.NameForDisplay + "? (Press Y or N)", true)}.ToArray();
		}

		protected override void Print(ConnectionString printer, EntryEvent entry)
		{
			PrintCertificateEvent.Print(Application, printer, entry);
		}
	}
}
