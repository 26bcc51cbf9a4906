/*
 * Wraps a "Service URL" text box whose value is loaded from and saved to an application ini
 * setting under a key supplied by the caller. When the setting is empty, the box falls back to a
 * supplied default. StartQuestions returns a confirmation question when the visible box holds
 * anything but that default. The application is reached through the text box's containing view.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
	public class ServiceUrlControl : IControl
	{
		private string iniServiceUrl;
		private string defaultServiceUrl;
		private TextBoxText serviceUrl;

		public ServiceUrlControl (View view, string iniServiceUrl, string defaultServiceUrl)
		{
			this.iniServiceUrl = iniServiceUrl;
			this.defaultServiceUrl = defaultServiceUrl;

			serviceUrl = new TextBoxText (view);
			serviceUrl.Label = "Service URL";
		}

		public void ReadFromIni ()
		{
			serviceUrl.Value = serviceUrl.LayoutBase.ContainingView.Application.GetIniSetting (iniServiceUrl);

			// Both null and empty ini values fall back to the default URL.
			if (String.IsNullOrEmpty (serviceUrl.Value))
				serviceUrl.Value = defaultServiceUrl;
		}

		public void WriteToIni ()
		{
			serviceUrl.LayoutBase.ContainingView.Application.WriteIniSetting (iniServiceUrl, serviceUrl.Value);
		}

		public MultipleQuestion [] StartQuestions ()
		{
			List <MultipleQuestion> questions = new List<MultipleQuestion> ();

			// A hidden box never produces the question; otherwise any value differing from the
			// default, including one differing only in case, adds a single question.
			if (serviceUrl.Visible && (serviceUrl.Value != defaultServiceUrl))
				questions.Add (new MultipleQuestion ("You are not using the default Service URL (" + defaultServiceUrl + "). Continue?", true,
					null, null));

			return questions.ToArray ();
		}

		public bool Visible {
			set { serviceUrl.Visible = value; }
		}

		public bool Enabled {
			set { serviceUrl.Enabled = value; }
		}

		public bool Required {
			set { serviceUrl.Required = value; }
		}

		public String Value {
			get { return serviceUrl.Value; }
		}
    }
}
