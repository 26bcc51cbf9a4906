/*
 * Keeps a list of FileLoggerFileInfo records and sorts it in place through two comparers that
 * forward to the record's own compare methods. One sorts by Index, ascending. The other sorts by
 * LastChanged, newest first, because that compare method swaps its operands.
 */
using System;
using System.Collections.Generic;

namespace GaldaVio.Common
{
	internal class FileLoggerFileInfoList
	{
		#region "Constructor"
		public FileLoggerFileInfoList()
		{
			this.Items = new List<FileLoggerFileInfo>();
		}
		#endregion

		#region "Properties"

		public FileLoggerFileInfo this[int index]
		{
			get { return this.Items[index]; }
			set { this.Items[index] = value; }
		}

		public List<FileLoggerFileInfo> Items { get; set; }
		#endregion
	
		#region "Interface"
		
		public void SortByIndex()
		{
			FileLoggerFileInfoIndexComparer comparer = new FileLoggerFileInfoIndexComparer();
			this.Items.Sort(comparer);
		}
		
		public void SortByLastChanged()
		{
			FileLoggerFileInfoLastChangedComparer comparer = new FileLoggerFileInfoLastChangedComparer();
			this.Items.Sort(comparer);
		}

		#endregion
	}
	
	internal class FileLoggerFileInfoLastChangedComparer :IComparer<FileLoggerFileInfo>
	{
		public int Compare(FileLoggerFileInfo x, FileLoggerFileInfo y)
		{
			// Starts at 1, so when either side is null x counts as greater; two nulls also give 1,
			// not 0.
			int compareResult = 1;
			
			if( x != null && y != null)
				compareResult = x.CompareLastChangedTo(y);
			
			return compareResult;
		}
	}
	
	internal class FileLoggerFileInfoIndexComparer :IComparer<FileLoggerFileInfo>
	{
		public int Compare(FileLoggerFileInfo x, FileLoggerFileInfo y)
		{
			// Same null rule as the LastChanged comparer: a null on either side yields 1.
			int compareResult = 1;
			
			if( x != null && y != null)
				compareResult = x.CompareIndexTo(y);
			
			return compareResult;
		}
	}

}
