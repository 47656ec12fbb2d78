using System.Reflection;
using Devart.Shell;

[assembly: AssemblyTitle("sytaTor Studio")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: ProductInfo(ProductName = "sytaTor Studio", ProductPrefix = "for SQL Server", CompanyName = "Fenravia",
	ConfigFolderName = "sytaTor Studio")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SytaTor.Start")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SytaTor.Tests")]
