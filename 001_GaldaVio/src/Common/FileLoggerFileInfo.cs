using System;

namespace GaldaVio.Common
{
	internal class FileLoggerFileInfo
	{
		#region "Porperties"

		public int Index { get; set; }

		public DateTime LastChanged { get; set; }

		public string FullPath { get; set; }

		public string OriginalFileName{ get; set; }

		#endregion

		#region "Interface"


		/// <summary>
		/// Compares the index of the current instance to another object of the same type and returns an integer that indicates whether the 
		/// index of the current instance precedes, follows, or appears in the same position in the sort order as the index of another FileLoggerFileObject
		/// instance.
		/// </summary>
		/// <param name="right">An object to compare with the current instance.</param>
		/// <exception cref="System.ArgumentException">Throw if right is not of type FileLoggerFileInfo</exception>
		public int CompareIndexTo(object right)
		{
			int compareIndex;

			// A null argument also fails this test and throws ArgumentException.
			if (!(right is FileLoggerFileInfo))
				throw new ArgumentException("Argument is not a FileLoggerFileInfo instance.", "right");

			FileLoggerFileInfo rightFile = right as FileLoggerFileInfo;
			// Ascending by Index.
			compareIndex = Index.CompareTo(rightFile.Index);

			return compareIndex;
		}

		/// <summary>
		/// Compares the LastChanged Timestamp of the current instance to another object of the same type and returns an integer that indicates whether the 
		/// Timestamp of the current instance precedes, follows, or appears in the same position in the sort order as the index of another FileLoggerFileObject
		/// instance.
		/// </summary>
		/// <param name="right">An object to compare with the current instance.</param>
		/// <exception cref="System.ArgumentException">Throw if right is not of type FileLoggerFileInfo</exception>
		public int CompareLastChangedTo(object right)
		{
			int compareIndex;

			if (!(right is FileLoggerFileInfo))
				throw new ArgumentException("Argument is not a FileLoggerFileInfo instance.", "right");

			FileLoggerFileInfo rightFile = right as FileLoggerFileInfo;
			// Operands are reversed, so a later LastChanged sorts first.
			compareIndex = rightFile.LastChanged.CompareTo(LastChanged);

			return compareIndex;
		}
		#endregion
	}
}
