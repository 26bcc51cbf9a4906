/*
 * Turns a compact, space-separated rule string into per-flag permission states for a device's
 * hardware configuration, then enforces those states on a device object. Parse builds a fresh
 * instance from the string and the firmware and code-number bounds. ValidateAndFixConfiguration
 * reads only that instance's fields and writes the forced values into the device it is given. An
 * instance does nothing while ModeNotAllowed is true, which is the case for null, empty and
 * "notallowed" input. Parse leaves the SimSrr, GsmDn and EcoMode fields at their NotAllowed
 * defaults.
 */
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus {
    internal sealed class HwConfigFlagValidity {

        /// <summary>
        /// Defaults to true, so a bare instance disables enforcement: ValidateAndFixConfiguration
        /// returns immediately while this holds.
        /// </summary>
        public bool ModeNotAllowed = true;
        public bool ExpertModeOnly;

        public int MinimumFirmwareRequired;
        public int MaximumFirmwareAllowed;

        public int MinimumCodeNumber;
        public int MaximumCodeNumber;

        /// <summary>
        /// Every flag starts as NotAllowed, and Parse overwrites only the flags whose letter
        /// appears in the string.
        /// </summary>
        public FlagValues RealTimeClock = FlagValues.NotAllowed;
        public FlagValues AutoSend = FlagValues.NotAllowed;
        public FlagValues ExtendedProtocol = FlagValues.NotAllowed;
        public FlagValues Card6With192Records = FlagValues.NotAllowed;
        public FlagValues SprintMode = FlagValues.NotAllowed;
        public FlagValues StopIfBackupFull = FlagValues.NotAllowed;
        public FlagValues EcoMode = FlagValues.NotAllowed;
        public FlagValues SrRadioSendLast = FlagValues.NotAllowed;
        public FlagValues SrRadioSendUnsent = FlagValues.NotAllowed;
        public FlagValues SrRadioSendAll = FlagValues.NotAllowed;
        public FlagValues AirPlusTimingMode = FlagValues.NotAllowed;
        public FlagValues AllowGateMode = FlagValues.NotAllowed;
        public FlagValues SimSrrModifiedD3 = FlagValues.NotAllowed;
        public FlagValues SimSrrHandshakeMode = FlagValues.NotAllowed;
        public FlagValues SimSrrTelegramMode = FlagValues.NotAllowed;
        public FlagValues SimSrrRadioFrequency = FlagValues.NotAllowed;

        public FlagValues GsmDnModemEnable = FlagValues.NotAllowed;
        public FlagValues GsmDnHandshakeMode = FlagValues.NotAllowed;
        public FlagValues GsmDnSrrConfigurable = FlagValues.NotAllowed;

        public FlagValues OpticalFeedback1 = FlagValues.NotAllowed;
        public FlagValues FlipDisplay = FlagValues.NotAllowed;
        public FlagValues AcousticFeedback = FlagValues.NotAllowed;

        /// <summary>
        /// The firmware and code-number bounds are copied into the result without being checked
        /// here.
        /// </summary>
        public static HwConfigFlagValidity Parse(string value, int minimumFirmwareRequired = 0, int maximumFirmwareAllowed = 0, int minimumCodeNumber = 1, int maximumCodeNumber = 511) {

            // This early return skips the supplied bounds, so the firmware and code-number fields
            // are all zero rather than the parameter defaults.
            if (string.IsNullOrEmpty(value)) return new HwConfigFlagValidity { ModeNotAllowed = true };

            var validity = new HwConfigFlagValidity {
                ModeNotAllowed = true,
                MinimumFirmwareRequired = minimumFirmwareRequired,
                MaximumFirmwareAllowed = maximumFirmwareAllowed,
                MinimumCodeNumber = minimumCodeNumber,
                MaximumCodeNumber = maximumCodeNumber
            };

            // Lowercasing makes the letters and suffixes case-insensitive, so "R!" acts like "r!".
            // Any spaces the Replace leaves behind are dropped by the Split below.
            value = value.Replace("  ", " ").Trim().ToLower();

            switch (value) {
                case "notallowed": return validity;

                case "expertonly":
                    validity.ModeNotAllowed = false;
                    validity.ExpertModeOnly = true;
                    return validity;
            }

            // The 11-character prefix is stripped and the rest is parsed as usual, with
            // ExpertModeOnly kept true; "expertonly:a! e" continues as "a! e".
            if (value.StartsWith("expertonly:")) {
                value = value.Substring(11);
                validity.ExpertModeOnly = true;
            }

            // Any other string enables enforcement, even if none of its tokens is recognized.
            validity.ModeNotAllowed = false;

            var values = value.Split(new[] { " "}, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (var code in values) {
                if (string.IsNullOrEmpty(code)) continue;

                // A token with an unrecognized ending, such as "a?" or "ab", stays NotDefined, and
                // enforcement ignores that state.
                var mode = FlagValues.NotDefined;

                // Only the last character is tested and it can match at most one suffix: "r!"
                // gives MustBeSet, "rx" gives MustNotBeSet, "r-" gives NotAllowed.
                if (code.EndsWith("!")) mode = FlagValues.MustBeSet;
                if (code.EndsWith("x")) mode = FlagValues.MustNotBeSet;
                if (code.EndsWith("-")) mode = FlagValues.NotAllowed;

                // A bare letter such as "a" means CanBeModified. This check also overrides the
                // suffix checks when the token is a lone "x".
                if (code.Length == 1) mode = FlagValues.CanBeModified;

                // The first character selects the flag, and unknown characters such as "z" are
                // skipped. A later token for the same flag wins, so "a! ax" leaves AutoSend as
                // MustNotBeSet.
                switch (code.Substring(0, 1)) {
                    case "r": validity.RealTimeClock = mode; break;
                    case "a": validity.AutoSend = mode; break;
                    case "e": validity.ExtendedProtocol = mode; break;
                    case "c": validity.Card6With192Records = mode; break;
                    case "s": validity.SprintMode = mode; break;
                    case "f": validity.StopIfBackupFull = mode; break;
                    case "1": validity.SrRadioSendLast = mode; break;
                    case "2": validity.SrRadioSendUnsent = mode; break;
                    case "3": validity.SrRadioSendAll = mode; break;
                    case "p": validity.AirPlusTimingMode = mode; break;
                    case "g": validity.AllowGateMode = mode; break;
                    case "d": validity.AcousticFeedback = mode; break;
                    case "o": validity.OpticalFeedback1 = mode; break;
                    case "q": validity.FlipDisplay = mode; break;
                }
            }

            return validity;
        }

        /// <summary>
        /// Apart from the SimSrr and GsmDn fields, a flag changes the device only when it is
        /// MustBeSet or MustNotBeSet. CanBeModified, NotDefined and NotAllowed leave the device
        /// value as it was.
        /// </summary>
        public void ValidateAndFixConfiguration(ref GaldavioDevice device) {

            if (ModeNotAllowed) return;

            switch (AutoSend) {
                case FlagValues.MustBeSet: device.AutoSendMode = true; break;
                case FlagValues.MustNotBeSet: device.AutoSendMode = false; break;
            }

            switch (ExtendedProtocol) {
                // The flag is inverted onto the device: requiring the extended protocol turns
                // legacy mode off.
                case FlagValues.MustBeSet: device.LegacyProtocolMode = false; break;
                case FlagValues.MustNotBeSet: device.LegacyProtocolMode = true; break;
            }

            switch (Card6With192Records) {
                case FlagValues.MustBeSet: device.Card6With192Records = true; break;
                case FlagValues.MustNotBeSet: device.Card6With192Records = false; break;
            }

            switch (SprintMode) {
                case FlagValues.MustBeSet: device.SprintMode = true; break;
                case FlagValues.MustNotBeSet: device.SprintMode = false; break;
            }

            switch (StopIfBackupFull) {
                case FlagValues.MustBeSet: device.StopIfBackupFull = true; break;
                case FlagValues.MustNotBeSet: device.StopIfBackupFull = false; break;
            }

            // SendUnsent takes priority, then SendLast, then SendAll, so "1! 2!" yields
            // SendUnsent. If none is MustBeSet, SrRadioFlags is left unchanged.
            if (SrRadioSendUnsent == FlagValues.MustBeSet) device.SrRadioFlags = AirPlusRadioMode.SendUnsent;
            else if (SrRadioSendLast == FlagValues.MustBeSet) device.SrRadioFlags = AirPlusRadioMode.SendLast;
            else if (SrRadioSendAll == FlagValues.MustBeSet) device.SrRadioFlags = AirPlusRadioMode.SendAll;

            switch (AirPlusTimingMode) {
                case FlagValues.MustBeSet: device.BeaconModeFlags = BeaconTimingMode.AirplusTiming; break;
                case FlagValues.MustNotBeSet: device.BeaconModeFlags = BeaconTimingMode.NormalMode; break;
            }

            // Unlike the switches above, these also act on NotAllowed. Because Parse never assigns
            // these fields, they hold NotAllowed, so every enabled run sets ModD3 to 0xFF and the
            // following handshake, telegram and modem values to 1 or true.
            switch (SimSrrModifiedD3) {
                case FlagValues.MustBeSet: device.SimSrrUseModD3Protocol = 1; break;
                case FlagValues.MustNotBeSet: device.SimSrrUseModD3Protocol = 0; break;
                case FlagValues.NotAllowed: device.SimSrrUseModD3Protocol = 0xFF; break;
            }

            switch (SimSrrHandshakeMode) {
                case FlagValues.MustBeSet: device.SimSrrHandshakeMode = 1; break;
                case FlagValues.MustNotBeSet: device.SimSrrHandshakeMode = 0; break;
                case FlagValues.NotAllowed: device.SimSrrHandshakeMode = 1; break;
            }

            switch (SimSrrTelegramMode) {
                case FlagValues.MustBeSet: device.SimSrrTelegramMode = 1; break;
                case FlagValues.MustNotBeSet: device.SimSrrTelegramMode = 0; break;
                case FlagValues.NotAllowed: device.SimSrrTelegramMode = 1; break;
            }

            switch (GsmDnModemEnable) {
                case FlagValues.MustBeSet: device.GsmDnModemEnabled = true; break;
                case FlagValues.MustNotBeSet: device.GsmDnModemEnabled = false; break;
                case FlagValues.NotAllowed: device.GsmDnModemEnabled = true; break;
            }

            switch (GsmDnHandshakeMode) {
                case FlagValues.MustBeSet: device.GsmDnHandshakeMode = 1; break;
                case FlagValues.MustNotBeSet: device.GsmDnHandshakeMode = 0; break;
                case FlagValues.NotAllowed: device.GsmDnHandshakeMode = 1; break;
            }
        }
    }
}
