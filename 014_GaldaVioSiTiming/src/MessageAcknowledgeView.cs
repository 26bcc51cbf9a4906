using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Shows messages for a card or competitor one at a time (hire card to return, registration
	/// notes, lost/broken card) that must be acknowledged before the work that follows (printing
	/// splits) goes on. A message may offer to mark the matter as done: after the acknowledgement
	/// its question is asked, and yes runs its action. With no messages the work goes on at once.
	/// </summary>
	public class MessageAcknowledgeView : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>
	{
		/// <summary>
		/// A question asked after the message is acknowledged; yes runs the action.
		/// </summary>
		public class MarkAsDone
		{
			public MarkAsDone(string question, System.Action action)
			{
				Question = question;
				Action = action;
			}

			public string Question { get; private set; }
			public System.Action Action { get; private set; }
		}

		public class MessageToAcknowledge
		{
			public MessageToAcknowledge(string message, Color colour, MarkAsDone markAsDone = null)
			{
				Message = message;
				Colour = colour;
				this.MarkAsDone = markAsDone;
			}

			public string Message { get; private set; }
			public Color Colour { get; private set; }
			public MarkAsDone MarkAsDone { get; private set; }
		}

		private class Acknowledgement
		{
			public MessageToAcknowledge[] Messages;
			public System.Action AfterAcknowledged;
		}

		private Queue<Acknowledgement> waiting = new Queue<Acknowledgement>();
		private Acknowledgement current;
		private int messageIndex;

		private DataLabel message;
		private Button acknowledge;

		public MessageAcknowledgeView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		public override string GetName()
		{
			return "Acknowledge Message";
		}

		protected override void DelayedBuild()
		{
			message = new DataLabel(this);
			message.SetFont(Label.FontType.VeryBig);
			acknowledge = new Button(this);
			acknowledge.Text = "OK";
			acknowledge.SetImage("True.gif");
			acknowledge.ClickDelegate = Acknowledge;
		}

		/// <summary>
		/// Shows the messages, if any, and runs afterAcknowledged (when given) once all of them
		/// have been acknowledged; with none it runs straight away. Messages that arrive while
		/// others are showing wait their turn.
		/// </summary>
		public void AcknowledgeIfNeeded(MessageToAcknowledge[] messages, System.Action afterAcknowledged)
		{
			if (messages == null || messages.Length == 0)
			{
				if (current == null && waiting.Count == 0)
				{
					afterAcknowledged?.Invoke();
					return;
				}
				messages = new MessageToAcknowledge[0];
			}
			waiting.Enqueue(new Acknowledgement { Messages = messages, AfterAcknowledged = afterAcknowledged });
			if (current == null)
			{
				Application.OpenView(this);
				ShowNext();
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			ShowMessage();
		}

		private void ShowNext()
		{
			while (current == null && waiting.Count > 0)
			{
				current = waiting.Dequeue();
				messageIndex = 0;
				if (current.Messages.Length == 0)
				{
					Finished();
				}
			}
			ShowMessage();
		}

		private void ShowMessage()
		{
			if (message == null || current == null || messageIndex >= current.Messages.Length)
			{
				return;
			}
			MessageToAcknowledge toAcknowledge = current.Messages[messageIndex];
			message.SetText(toAcknowledge.Message, toAcknowledge.Colour);
			acknowledge.SetFocus();
		}

		private void Acknowledge()
		{
			if (current == null)
			{
				return;
			}
			MarkAsDone markAsDone = current.Messages[messageIndex].MarkAsDone;
			if (markAsDone == null)
			{
				NextMessage();
			}
			else
			{
				Application.ShowQuestion(markAsDone.Question, delegate
				{
					markAsDone.Action();
					NextMessage();
				}, NextMessage);
			}
		}

		private void NextMessage()
		{
			messageIndex++;
			if (messageIndex < current.Messages.Length)
			{
				ShowMessage();
				return;
			}
			if (!waiting.Any(next => next.Messages.Length > 0))
			{
				Application.CloseView();
			}
			Finished();
			ShowNext();
		}

		private void Finished()
		{
			Acknowledgement done = current;
			current = null;
			done.AfterAcknowledged?.Invoke();
		}
	}
}
