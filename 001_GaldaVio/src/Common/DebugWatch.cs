/*
 * Extends Stopwatch with split times kept in two parallel lists: the elapsed ticks at each
 * AddSplit, and the gap since the split before it.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace GaldaVio.Common
{
	public sealed class DebugWatch : Stopwatch
	{
		private List<long> _splitList = new List<long>();
		private List<long> _deltaSplitList = new List<long>();

		public List<long> Splits
		{
			get { return _splitList;}
		}
		
		public List<long> DeltaSplits
		{
			get { return _deltaSplitList;}
		}
		
		public long AddSplit()
		{
			if(!this.IsRunning) return 0;
			
			var ticks = this.ElapsedTicks;
			// The first split has no predecessor, so its delta is 0; splits at 100 and 250 ticks
			// give deltas 0 and 150.
			var deltaTicks = _splitList.Count == 0 ? 0 : (ticks - _splitList[_splitList.Count-1]) ; 
			_deltaSplitList.Add(deltaTicks);
			_splitList.Add(ticks);
			
			return deltaTicks;
		}
		
		public long TicksSinceLastSplit
		{
			get {
				if(!this.IsRunning) return 0;
				if(_splitList.Count == 0) return this.ElapsedTicks;
				return ElapsedTicks - _splitList[_splitList.Count-1];
			}
		}
		
		/// <summary>
		/// Hides Stopwatch.Reset rather than overriding it, so a call through a Stopwatch reference
		/// keeps the lists.
		/// </summary>
		public new void Reset()
		{
			_splitList = new List<long>();
			_deltaSplitList = new List<long>();
			base.Reset();
		}
	}
}
