namespace GaldaVio.Base {
    /// <summary>Configuration card SI-G.S.M.</summary>
    public class SiGSMConfig : MemoryConfigBase {
        /// <summary>
        /// Selects BackupMemorySize: true gives 2048 * 64 = 131072 bytes, false gives 1200 * 64 =
        /// 76800 bytes.
        /// </summary>
        public bool FixedMemory { get; internal set; }

        /// <summary>TRUE if memory will override if full.</summary>
        public override bool MemoryOverflow { get { return true; } }

        /// <summary>Configured backup memory size in bytes.</summary>
        public override int BackupMemorySize { get { return FixedMemory ? 2048 * 64 : 1200 * 64; } }

        /// <summary>Configured first backup memory address.</summary>
        public override int FirstBackupMemoryAt { get { return 0; } }

        public SiGSMConfig() { }
    }
}
