using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;

// General
[assembly: AssemblyCompany("Fingerprint")]
[assembly: AssemblyProduct("Robot ArtDirector Support Library")]
[assembly: AssemblyCopyright("© DRAVEVIO. All rights reserved.")]
[assembly: AssemblyTrademark("")]


// Version information for assembly consists of the following four values:
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("6.4.1664.0")]
[assembly: AssemblyFileVersion("6.4.1664.0")]
[assembly: AssemblyInformationalVersion("6.4.1664.0")]
[assembly: NeutralResourcesLanguage("")]
