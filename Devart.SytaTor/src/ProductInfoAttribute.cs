using System;

namespace Devart.Shell
{
	/// <summary>
	/// Names the product an assembly belongs to; ProductInfo builds the product's names from it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ProductInfoAttribute : Attribute
	{
		public string ProductName { get; set; }

		public string ProductYear { get; set; }

		public string ProductEdition { get; set; }

		public string ProductPrefix { get; set; }

		public string BuildType { get; set; }

		public string CompanyName { get; set; }

		public string ConfigFolderName { get; set; }
	}
}
