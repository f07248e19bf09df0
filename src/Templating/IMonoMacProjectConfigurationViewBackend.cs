using System;

namespace MonoDevelop.MonoMac.Templating
{
	/// <summary>
	/// The view of the new-project configuration page, bound to the page that created it.
	/// </summary>
	internal interface IMonoMacProjectConfigurationViewBackend : IDisposable
	{
		MonoMacProjectTemplateWizardPage WizardPage { get; set; }
	}
}
