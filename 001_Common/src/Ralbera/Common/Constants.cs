/*
 * Groups compile-time integer constants for length limits and a period in minutes; callers inline
 * their values.
 */
namespace Ralbera.Common
{
    internal class Constants
    {
        public const int DomainNameMaxLength = 60;
        public const int PasswordMaxLength = 32;
        public const int DirectoryItemNameMaxLength = 90;
        public const int EmailValidationTimePeriodMinutes = 60;
    }
}
