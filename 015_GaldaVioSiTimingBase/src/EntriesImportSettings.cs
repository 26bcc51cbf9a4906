/*
 * Two immutable result holders for entry import. One pairs the chosen import mode with a flag for
 * updating entry masters. The other carries the outcome of matching an import row: whether the
 * import may go ahead, the matched entry master and entry event, and the error messages gathered.
 * Both are set once in their constructors and are only read afterwards.
 */
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase {
    public class EntriesImportModeExtended {
        private EntriesImportMode mode;
        public EntriesImportMode Mode {
            get {
                return mode;
            }
        }

        private bool shouldUpdateEntryMasters;
        public bool ShouldUpdateEntryMasters {
            get {
                return shouldUpdateEntryMasters;
            }
        }

        public EntriesImportModeExtended(EntriesImportMode mode, bool shouldUpdateEntryMasters) {
            this.mode = mode;
            this.shouldUpdateEntryMasters = shouldUpdateEntryMasters;
        }
    }

    public class EntriesImportFindEntryResult {
        private bool canImport;
        public bool CanImport {
            get {
                return canImport;
            }
        }

        private Entry entryMaster;
        public Entry EntryMaster {
            get {
                return entryMaster;
            }
        }

        private EntryEvent entryEvent;
        public EntryEvent EntryEvent {
            get {
                return entryEvent;
            }
        }

        private string[] errors;
        public string[] Errors {
            get {
                return errors;
            }
        }

        /// <summary>
        /// Arguments are stored as given, null references included. The errors array reference is
        /// kept rather than copied, so later changes to that array show through Errors.
        /// </summary>
        public EntriesImportFindEntryResult(bool canImport, Entry entryMaster, EntryEvent entryEvent, string[] errors) {
            this.canImport = canImport;
            this.entryMaster = entryMaster;
            this.entryEvent = entryEvent;
            this.errors = errors;
        }
    }
}
