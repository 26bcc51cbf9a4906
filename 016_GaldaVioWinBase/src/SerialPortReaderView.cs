/*
 * Turns the multi-reader base view into a view with exactly one port reader. It passes a reader
 * count of 1 to the base and routes the index-based overrides to reader 0. Subclasses implement
 * single-config versions instead, and sealing the index-based versions keeps them from overriding
 * those.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.WinBase
{
  public abstract class SerialPortReaderView<T1, T2, T3> :
    SerialPortReaderViewBase<T1, T2, T3>
      where T1 : WinDataApplication<T2>
      where T2 : Database
      where T3 : View.DataTableCacheGetBase
  {
    public SerialPortReaderView(
      T1 application, View parentView, 
      bool progressBar = false, bool isRadio = false, 
      bool autoHide = false, SlaveFunctionDetails slaveFunctionDetails = null, string closeViewPortOpenQuestion = null)
      : base(application, parentView, 1, progressBar, isRadio, autoHide, slaveFunctionDetails, closeViewPortOpenQuestion)
    { }

    /// <summary>
    /// Shortcut for the only reader, at index 0.
    /// </summary>
    protected ISerialPortReaderControl Reader => GetReader(0);

    protected sealed override String PortReaderTitle(int portReaderControlPtr)
    {
      return null; // No specific title for control 0
    }

    protected sealed override HardwareIncorrect CheckMasterCorrect(int portReaderControlPtr, ConfigBase masterConfig)
    {
      // portReaderControlPtr is 0
      return CheckMasterCorrect(masterConfig);
    }

    protected abstract HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig);

    protected sealed override void PortOpened(ConfigBase[] masterConfigs)
    {
      base.PortOpened(masterConfigs);
      // The base handling runs first; then the single-config hook receives the one config, at
      // index 0.
      PortOpened(masterConfigs[0]);
    }

    /// <summary>
    /// Empty by default, so subclasses override it only when they need to act on opening.
    /// </summary>
    protected virtual void PortOpened(ConfigBase masterConfig)
    { }
  }
}
