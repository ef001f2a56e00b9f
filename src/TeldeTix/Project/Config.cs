/*
 * Holds one product's wording, coach scene name, asset directory and interesting training category
 * names. Current is a single static instance built with fixed values.
 */
using System.Collections.Generic;

namespace TeldeTix.Project
{
	/// <summary>
	/// The wording, scenes and training categories of the product this build is.
	/// </summary>
	public class Config
	{
		public string ProductName;
		public string DetailedProductName;
		public string SmoothnessWording;
		public string SmoothnessWordingCapitalized;
		public string SmoothnessWordingAsAdjective;
		public string CoachScene;
		public string SourceAssetDirectory;
		public IEnumerable<string> InterestingTrainingCategories;

		/// <summary>
		/// This is a writable nullable static that starts as Version.Alive. Current is readonly
		/// only as a reference, since all of Config's fields are public and can be reassigned.
		/// </summary>
		public static Version? CurrentVersion = Version.Alive;

		public static readonly Config Current = new Config {
			ProductName = "Biofeedback Trainer",
			DetailedProductName = "Biofeedback Trainer for mobile devices",
			SmoothnessWording = "smoothness",
			SmoothnessWordingCapitalized = "Smoothness",
			SmoothnessWordingAsAdjective = "smooth",
			CoachScene = "Coach",
			SourceAssetDirectory = "Default",
			InterestingTrainingCategories = new[] { "GraphTraining", "MobileGames", "MobileOverlay" }
		};
	}
}
