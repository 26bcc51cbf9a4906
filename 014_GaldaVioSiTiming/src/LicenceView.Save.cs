using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// The saving half of the licence views: the key editor stores the club and key it shows (the
	/// licence's own save checks the key and refuses one that is not valid), and the views save,
	/// delete or set active through it.
	/// </summary>
	public partial class LicenceView
	{
		private void SetActive()
		{
			RunTransactionShowError(SetSelectedLicenceActive, AfterSaveLicence);
		}

		private partial class LicenceKeyControl<T>
		{
			/// <summary>
			/// Stores the club and key in the licence given, or in a new one when it is null; a new
			/// licence becomes the active one when none is active yet.
			/// </summary>
			public void Save(Licence licence, Database.TransactionSuccessDelegate afterSave)
			{
				view.RunTransactionShowError(delegate (DataTransaction transaction)
				{
					Licence saveLicence = licence ?? new Licence(view.Application.Database);
					saveLicence.ChangeClubAndKey(name.Value, licenceKey.Value);
					saveLicence.Save(transaction, false, false);
					if (view.Application.Database.ActiveLicence == null)
					{
						view.Application.Database.SetActiveLicence(transaction, saveLicence);
					}
				}, afterSave);
			}
		}

		private partial class AddLicenceView
		{
			public void Save()
			{
				licenceControl.Save(null, Application.CloseView);
			}
		}

		private partial class ModifyLicenceView
		{
			public void Save()
			{
				licenceControl.Save(DataTableCacheGet.Licence, Application.CloseView);
			}

			public void Delete()
			{
				RunTransactionShowError(Delete, AfterDelete);
			}
		}
	}
}
