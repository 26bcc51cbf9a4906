/*
 * Pairs a message type with its text; the constructor alone sets both fields and the properties
 * only read them.
 */
namespace GaldaVio.Constants
{
    public class AdminMessage
    {
        private AdminMessageType messageType;
        private string message;

        public AdminMessage(AdminMessageType messageType, string message)
        {
            this.messageType = messageType;
            this.message = message;
        }

        public AdminMessageType MessageType => messageType;

        public string Message => message;
    }

}
