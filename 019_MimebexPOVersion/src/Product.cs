/*
 * Holds fixed product constants and passes the version pattern to the assembly attribute, then
 * exposes the resulting version read back at runtime.
 */
using System;
using System.Reflection;

[assembly: AssemblyVersion(Mimebex.PO.Version.Product.AssemblyVersion)]

namespace Mimebex.PO.Version
{
    public static class Product
    {
        public const string Name = "VelneBex";
        public const string Description = "Excel Addin for Petroleum Engineers";
        public const string Manufacturer = "Team 76 LTD";
        public const string WixUpgradeCode = "{71DB4B45-4F90-4EF9-9D13-88BA63A066C0}";
        public const string WebsiteUrl = "https://product-site.example/";

        /// <summary>
        /// The asterisk makes the build fill in the build and revision numbers, so only major 1 and
        /// minor 15 are fixed.
        /// </summary>
        public const string AssemblyVersion = "1.15.*";


        public static readonly System.Version Version = AssemblyHelpers.GetVersion();

    }
}
