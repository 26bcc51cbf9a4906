using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    /// <summary>
    /// One station reader over SerialPortReaderViewBase&lt;T&gt;, as SerialPortReaderView&lt;T1, T2&gt; is
    /// over the two-argument base: the one-argument view bases (DownloadViewBase&lt;T&gt; and the others)
    /// derive from it.
    /// </summary>
    public abstract class SerialPortReaderView<T> : SerialPortReaderViewBase<T>
        where T : WinApplication
    {
        /// <summary>
        /// Passes one reader to the base, so index 0 is the only reader. Reader and the
        /// single-config overrides rely on that.
        /// </summary>
        public SerialPortReaderView(T application, View parentView, bool progressBar = false, bool isRadio = false, bool autoHide = false, SlaveFunctionDetails slaveFunctionDetails = null, string closeViewPortOpenQuestion = null)
            : base(application, parentView, 1, progressBar, isRadio, autoHide, slaveFunctionDetails, closeViewPortOpenQuestion)
        {
        }

        protected ISerialPortReaderControl Reader { get { return GetReader(0); } }

        /// <summary>
        /// There is only one reader, so there is no per-reader title.
        /// </summary>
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
            // The base handling runs before the one-config hook. masterConfigs[0] belongs to the
            // only reader.
            base.PortOpened(masterConfigs);
            PortOpened(masterConfigs[0]);
        }

        protected virtual void PortOpened(ConfigBase masterConfig)
        {
        }
    }
}
