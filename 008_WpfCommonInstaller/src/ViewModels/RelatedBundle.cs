/*
 * Plain data holder for a related bundle: its version, product code and relation operation.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WpfCommonInstaller.ViewModels
{
    public class RelatedBundle
    {
        public Version Version { get; set; }
        public string ProductCode { get; set; }
        public RelatedOperation RelatedOperation { get; set; }
    }
}
