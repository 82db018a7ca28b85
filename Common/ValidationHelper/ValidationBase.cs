using System.Linq;
using eBalanceKitResources.Localisation;

namespace Utils.ValidationHelper
{
    public class ValidationBase
    {
        /// <summary>
        /// Returns the localized validation text whose key is the message with all but letters and
        /// digits removed ("Ungültige Steuernummer." gives "UngültigeSteuernummer"), else the message.
        /// </summary>
        public static string CheckMessageInLocalizedFile(string message)
        {
            if (string.IsNullOrEmpty(message)) return message;
            var key = new string(message.Where(char.IsLetterOrDigit).ToArray());
            return ResourcesValidationErrors.ResourceManager.GetString(key, ResourcesValidationErrors.Culture) ?? message;
        }
    }
}
