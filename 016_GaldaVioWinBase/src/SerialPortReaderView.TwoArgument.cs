/*
 * Narrows the multi-reader serial port view base to a single reader by passing 1 to the base
 * constructor after the parent view, and Reader returns reader 0. The per-reader hooks are sealed
 * and forward to single-reader versions. The title is always null, the master check drops the
 * reader index, and PortOpened passes on only the first config. Subclasses implement
 * CheckMasterCorrect(ConfigBase) and may override PortOpened(ConfigBase).
 */
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
    public abstract class SerialPortReaderView<T1, T2> : SerialPortReaderViewBase<T1, T2>
        where T1 : WinApplication
        where T2 : View.DataTableCacheGetBase
    {
        public SerialPortReaderView(T1 application, View parentView, bool progressBar = false, bool isRadio = false, bool autoHide = false, SlaveFunctionDetails slaveFunctionDetails = null, string closeViewPortOpenQuestion = null)
            : base(application, parentView, 1, progressBar, isRadio, autoHide, slaveFunctionDetails, closeViewPortOpenQuestion)
        {
        }

        protected ISerialPortReaderControl Reader { get { return GetReader(0); } }

        protected sealed override string PortReaderTitle(int portReaderControlPtr)
        {
            return null;
        }

        protected sealed override HardwareIncorrect CheckMasterCorrect(int portReaderControlPtr, ConfigBase masterConfig)
        {
            return CheckMasterCorrect(masterConfig);
        }

        protected abstract HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig);

        protected sealed override void PortOpened(ConfigBase[] masterConfigs)
        {
            base.PortOpened(masterConfigs);
            // The base handling runs first, then the single-config hook receives the first entry.
            PortOpened(masterConfigs[0]);
        }

        protected virtual void PortOpened(ConfigBase masterConfig)
        {
        }
    }
}
