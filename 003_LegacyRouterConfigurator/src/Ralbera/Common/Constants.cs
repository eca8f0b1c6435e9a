/*
 * Compile-time limits on name and password lengths plus a period in minutes; being const, the
 * values are copied into callers when they compile, so callers must be rebuilt after a change.
 */
using System;
using LegacyRouterConfigurator;

using Ralbera.Common;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;


namespace Ralbera.Common
{
    class Constants
    {
        public const Int32 DomainNameMaxLength = 60;
        public const Int32 PasswordMaxLength = 32;
        public const Int32 DirectoryItemNameMaxLength = 90;
        public const Int32 EmailValidationTimePeriodMinutes = 60;
    }
}
