/*
 * Picks the default build action of a file added to a Mac app project: first by extension, then by
 * an enclosing asset folder, otherwise from the base policy.
 */
using MonoDevelop.Core;
using MonoDevelop.MacDev;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// Default build actions of files added to a Mac app project.
	/// </summary>
	public class MonoMacBuildActionPolicy : MacBuildActionPolicy
	{
		public MonoMacBuildActionPolicy (FilePath[] resourcePrefixes) : base (resourcePrefixes)
		{
		}

		public override string GetDefaultBuildAction (FilePath vpath)
		{
			// Lower-casing makes ".XIB" match like ".xib".
			switch (vpath.Extension.ToLowerInvariant ()) {
			case ".xib":
			case ".storyboard":
				return "InterfaceDefinition";
			case ".intentdefinition":
				return "IntentDefinition";
			case ".metal":
				return "Metal";
			case ".mlmodel":
				return "CoreMLModel";
			case ".dae":
				return "Collada";
			}

			// Extensions win, so a .metal file inside an .xcassets folder still gets Metal.
			if (IsInsideSpecialFolder (vpath, ".xcassets"))
				return "ImageAsset";
			if (IsInsideSpecialFolder (vpath, ".atlas"))
				return "AtlasTexture";
			if (IsInsideSpecialFolder (vpath, ".scnassets"))
				return "SceneKitAsset";

			return base.GetDefaultBuildAction (vpath);
		}
	}
}
