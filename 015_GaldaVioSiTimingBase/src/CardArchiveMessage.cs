using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Class encapsulating messages about card archive data.
	/// </summary>
	public class CardArchiveMessage
	{
		/// <summary>
		/// Get appropriate message for a given card number - considered 'undefined' status if not known.
		/// Will check the event to see if the card is expected back with a specified entry (if any are specified).
		/// </summary>
		public static CardArchiveMessage GetMessage(Event eventObj, EntryEvent entry, int cardNumber, bool selfService)
		{
			return GetMessageInternal(eventObj, entry, selfService, new int[] { cardNumber });
		}

		/// <summary>
		/// Get appropriate message for a given card number - considered 'undefined' status if not known. Also allows multiple card numbers.
		/// </summary>
		public static CardArchiveMessage GetMessage(Event eventObj, int[] cardNumbers)
		{
			return GetMessageInternal(eventObj, null, false, cardNumbers);
		}

		private static CardArchiveMessage GetMessageInternal(Event eventObj, EntryEvent entry, bool selfService, int[] cardNumbers)
		{
			List<string> messages = new List<string>();
			bool hirePrompt = false;
			// Every card is checked; if none has an archive record, the result is an empty message
			// and no prompt.
			foreach (int cardNumber in cardNumbers)
			{
				CardArchive cardArchive = CardArchive.FindByCardNumber(eventObj.Database, cardNumber);
				if (cardArchive != null)
				{
					switch (cardArchive.Status)
					{
						case CardArchiveStatus.Owned:
							break;
						case CardArchiveStatus.Hire:
							// let things go through if the card has now been collected (event has been manually updated)
							if (eventObj.HireCardToBeCollected(cardArchive.OrganisationName))
							{
								// A hire card due for collection is flagged unless a later event
								// shows it stays with this same entry.
								bool outCard = true;
								// if we have been passed an entry, check that it is to be returned with the correct entry event (or the same entry)
								if (entry != null)
								{
									Event checkNextEvent = entry.Event;
									// Walks the following events of the combined event; the first
									// event that lists this card decides the outcome, and later
									// ones are ignored.
									while ((checkNextEvent = entry.Event.CombinedEvent.NextEvent(checkNextEvent)) != null)
									{
										SiCard[] siCards = EntryEvent.GetByCardNumber(checkNextEvent, cardNumber);
										if (siCards.Length > 0)
										{
											// there is an entry event with that card number following the current event
											// check that it is to be returned to this entry, otherwise treat it as if it is due back now
											if (siCards[0].EntryEvent.Entry == entry.Entry)
											{
												// is to be returned after this event so it is as expected
												outCard = false;
											}
											break;
										}
									}
								}
								if (outCard)
								{
									if (selfService)
									{
										messages.Add("PLEASE RETURN HIRE CARD");
									}
									else
									{
										messages.Add("HIRE CARD - " + cardArchive.NameForDisplay + " (" + cardNumber.ToString() + ")");
									}
									// Only the hire warning sets the prompt; a lost-card message
									// alone is not treated as a hire prompt.
									hirePrompt = true;
								}
							}
							break;
						case CardArchiveStatus.LostOwned:
						case CardArchiveStatus.LostHire:
							messages.Add("CARD HAS BEEN REPORTED LOST (" + cardNumber.ToString() + ")");
							break;
						default:
							break;
					}
				}
			}
			// Messages are joined with "/" so that several cards can be reported on one line.
			return new CardArchiveMessage(String.Join("/", messages.ToArray()), hirePrompt);
		}

		private string message;
		private bool hirePrompt;

		private CardArchiveMessage(string message, bool hirePrompt)
		{
			this.message = message;
			this.hirePrompt = hirePrompt;
		}

		/// <summary>
		/// Get the message string.
		/// </summary>
		public string Message => message;

		/// <summary>
		/// If the message should be treated as a 'hire card' message, i.e. a message you want the user to notice.
		/// </summary>
		public bool HirePrompt => hirePrompt;
	}
}
