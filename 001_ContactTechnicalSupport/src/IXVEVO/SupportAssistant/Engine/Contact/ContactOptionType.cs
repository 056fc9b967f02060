/*
 * Named string codes for the kinds of contact option. PHONE "1" and CHAT "2" match the values
 * documented for ContactOption.Type, which is also a string.
 */
namespace IXVEVO.SupportAssistant.Engine.Contact
{
    public class ContactOptionType
    {
        public static readonly string OTHER = "0";//Service Center Locator or something else
        public static readonly string PHONE = "1";
        public static readonly string CHAT = "2";
        public static readonly string CALL_WITH_DATA = "3";
        public static readonly string CALL_ME = "6";
        public static readonly string SERVICE_CENTER_LOCATOR = "26";
    }
}
