/*
 * Carries a GaldavioCard as event data, with a matching handler delegate that receives it.
 */
using System;

namespace GaldaVio.Communication
{
	public sealed class CardConfigEventArgs : EventArgs
	{
		public GaldavioCard Card { get; private set; }

		public CardConfigEventArgs(GaldavioCard card)
		{
			Card = card;
		}
	}

	public delegate void CardConfigEventHandler(object sender, CardConfigEventArgs e); 
}
