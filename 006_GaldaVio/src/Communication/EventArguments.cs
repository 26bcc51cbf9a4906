using System;

namespace GaldaVio.Communication
{
    /// <summary>
    ///     Argument for event handlers raised by SiCard communications.
    /// </summary>
    public sealed class SiCardEventArgs : EventArgs
    {
        /// <summary>
        ///     The card read by the GaldaVio device.
        /// </summary>
        public GaldavioCard Card { get; private set; }

        /// <summary>
        ///     Initializes the event argument.
        /// </summary>
        /// <param name="card">The card.</param>
        public SiCardEventArgs(GaldavioCard card)
            : base()
        {
            // The card is stored as passed and may be null.
            this.Card = card;
        }
    }

    /// <summary>
    ///     Argument for event handlers raised by device time related events.
    /// </summary>
    public sealed class DeviceTimeEventArgs : EventArgs
    {
        /// <summary>
        ///     The value of the time event argument.
        /// </summary>
        public DeviceTime DeviceTime { get; private set; }

        /// <summary>
        ///     Creates the device time event argument.
        /// </summary>
        /// <param name="value">The device time information.</param>
        public DeviceTimeEventArgs(DeviceTime value)
            : base()
        {
            // The device time is stored as passed and may be null.
            this.DeviceTime = value;
        }
    }

    /// <summary>
    ///     Argument passed to progress related events during firmware upload and SRR dongle boot.
    /// </summary>
    public sealed class BootProgressEventArgs : EventArgs
    {
        /// <summary>
        ///     The result of the upgrade operation.
        /// </summary>
        public BootProgressResult Result { get; private set; }

        /// <summary>
        ///     The location of the firmware files to upgrade.
        /// </summary>
        public string FirmwareUpdatePath { get; private set; }

        /// <summary>
        ///     The firmware image file.
        /// </summary>
        public string FirmwareUpdateImageFile { get; private set; }

        /// <summary>
        ///     The firmware key file.
        /// </summary>
        public string FirmwareUpdateKeyFile { get; private set; }

        /// <summary>
        ///     The firmware version before the upgrade.
        /// </summary>
        public int OldFirmwareVersion { get; private set; }

        /// <summary>
        ///     The firmware version after the upgrade.
        /// </summary>
        public int NewFirmwareVersion { get; private set; }

        /// <summary>
        ///     The device serial as hexadecimal string.
        /// </summary>
        public string DeviceSerial { get; private set; }

        /// <summary>
        ///     The product configuration.
        /// </summary>
        public int ProductConfiguration { get; private set; }

        /// <summary>
        ///     The current operation description.
        /// </summary>
        public string CurrentOperationDescription { get; private set; }

        /// <summary>
        ///     The current write pointer.
        /// </summary>
        public int CurrentWritePointer { get; private set; }

        /// <summary>
        ///     The firmware image size.
        /// </summary>
        public int ImageSize { get; private set; }

        /// <summary>
        ///     Indicates the percentage that has been succcessfully sent.
        /// </summary>
        public double QualityPercentage { get; private set; }

        /// <summary>
        /// Every value is copied as given; nothing checks that the write pointer stays within the
        /// image size or that the percentage stays between 0 and 100.
        /// </summary>
        public BootProgressEventArgs(BootProgressResult result, string firmwarePath, string firmwareImageFile, string firmwareKeyFile, string deviceSerial, int productConfiguration, string currentOperationDescription, int oldFirmwareVersion, int newFirmwareVersion, int currentPointer, int imageSize, double qualityPercentage)
        {
            this.FirmwareUpdatePath = firmwarePath;
            this.FirmwareUpdateImageFile = firmwareImageFile;
            this.FirmwareUpdateKeyFile = firmwareKeyFile;
            this.DeviceSerial = deviceSerial;
            this.ProductConfiguration = productConfiguration;
            this.CurrentOperationDescription = currentOperationDescription;
            this.OldFirmwareVersion = oldFirmwareVersion;
            this.NewFirmwareVersion = newFirmwareVersion;
            this.CurrentWritePointer = currentPointer;
            this.ImageSize = imageSize;
            this.QualityPercentage = qualityPercentage;

            // The result is set last, but nothing reads it in between, so the order of these
            // assignments has no effect.
            this.Result = result;
        }
    }

    /// <summary>
    ///     Argument passed to progress related events during memory readout.
    /// </summary>
    public sealed class MemoryProgressEventArgs : EventArgs
    {
        /// <summary>
        ///     The current record.
        /// </summary>
        public int CurrentRecord { get; private set; }

        /// <summary>
        ///     The maximum number of records.
        /// </summary>
        public int MaxRecord { get; private set; }

        /// <summary>
        ///     The current block.
        /// </summary>
        public int CurrentBlock { get; private set; }

        /// <summary>
        ///     The maximum number of blocks.
        /// </summary>
        public int MaxBlock { get; private set; }

        /// <summary>
        /// Stores the readout position unchecked, so handlers that compute progress must guard
        /// against a zero record or block maximum.
        /// </summary>
        public MemoryProgressEventArgs(int currentRecord, int maxRecord, int currentBlock, int maxBlock)
            : base()
        {
            this.CurrentRecord = currentRecord;
            this.MaxRecord = maxRecord;
            this.CurrentBlock = currentBlock;
            this.MaxBlock = maxBlock;
        }
    }

    /// <summary>
    ///     Argument passed to events that signal the completion of a station configuration.
    /// </summary>
    public sealed class StationConfigurationEventArgs : EventArgs
    {
        /// <summary>
        ///     The device configured.
        /// </summary>
        public GaldavioDevice Device { get; private set; }

        /// <summary>
        ///     The station configuration result.
        /// </summary>
        public StationConfigurationResult Result { get; private set; }

        /// <summary>
        ///     Indicates if the current configuration is the default one.
        /// </summary>
        public Boolean IsDefaultConfiguration { get; private set; }

        /// <summary>
        /// Pairs the configured device with the result so one handler can serve several devices.
        /// </summary>
        public StationConfigurationEventArgs(GaldavioDevice device, StationConfigurationResult result, Boolean isDefaultConfiguration)
            : base()
        {
            this.Device = device;
            this.Result = result;
            this.IsDefaultConfiguration = isDefaultConfiguration;
        }
    }
}
