/*
 * Pairs a result Guid with its StoredResult3; both are set once in the constructor and are exposed
 * only through getters.
 */
using System;

namespace GaldaVio.SiTimingBase
{
	public class StoredResultCacheItem
	{
		private readonly Guid resultId;
		private readonly StoredResult3 storedResult;

		public StoredResultCacheItem(Guid resultId, StoredResult3 storedResult)
		{
			this.resultId = resultId;
			this.storedResult = storedResult;
		}

		public Guid ResultId
		{
			get
			{
				return resultId;
			}
		}

		public StoredResult3 StoredResult
		{
			get
			{
				return storedResult;
			}
		}
	}
}
