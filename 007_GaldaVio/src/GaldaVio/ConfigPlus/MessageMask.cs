
/*
 * Holds one process-wide MessageBoxMask in a static property. SetValue ORs bits in without ever
 * clearing them, and both checks require every queried bit to be set.
 */
namespace GaldaVio.ConfigPlus {

    public static class MessageMask {
        public static MessageBoxMask Value { get; set; }
        public static bool IsSetForField(MessageBoxMask field, MessageBoxMask value) => ((field & value) == value);
        public static bool IsSet(MessageBoxMask value) => ((MessageMask.Value & value) == value);
        public static void SetValue(MessageBoxMask value) => MessageMask.Value |= value;
    }
}
