using System.IO;
using OfficeOpenXml;

namespace GaldaVio.Base
{
    public static class ExcelHelper
    {
        /// <summary>
        /// A new, empty workbook that Save writes to filename. Any file of that name is deleted
        /// first, so nothing of it is carried over.
        /// </summary>
        public static ExcelPackage CreateExcelFile(string filename)
        {
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            return new ExcelPackage(new FileInfo(filename));
        }
    }
}
