/*
 * Renames classic MonoMac API members during a syntax-tree walk by handing each chosen identifier
 * and its new name to Replace from the base visitor. Both overrides choose a rename by member
 * name. Some renames apply whatever the receiver is. Others go through the private helper, which
 * resolves the receiver's type and renames only when that type, or one of its direct base types,
 * has the expected full name. Member references fall back to rules keyed on the receiver's
 * resolved type definition.
 */
using System;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp.Resolver;
using Mono.Cecil;
using MonoDevelop.MacDev.Migration;
using MonoDevelop.Ide.Editor;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace MonoDevelop.MonoMac.Migration
{
	public class ClassicToUnifiedMigrationVisitor : ClassicToUnifiedMigrationVisitorBase
	{
		public ClassicToUnifiedMigrationVisitor (ITextDocument editor, CSharpAstResolver resolver, AssemblyDefinition classicAssembly, AssemblyDefinition unifiedAssembly) : base (editor, resolver, classicAssembly, unifiedAssembly)
		{
		}

		protected override string ClassicNamespacePrefix {
			get {
				return "MonoMac.";
			}
		}

		/// <summary>
		/// Resolves target first as a type name (static use) and, failing that, as a variable's
		/// type. Only direct base types are checked, so a class two levels below CGContext does not
		/// match and its call keeps the old name. If neither resolution succeeds, nothing is
		/// renamed.
		/// </summary>
		void MigrateMethodInvocation (IdentifierExpression target, Identifier method, string typeFullName, string newMethodName)
		{
			var resolvedType = ResolveTypeDefinition (target);
			if (resolvedType == null) {
				resolvedType = ResolveVariableType (target);
			}

			if (resolvedType != null) {
				if (resolvedType.FullName == typeFullName) {
					Replace (method, newMethodName);
					return;
				}
				foreach (var baseTypeReference in resolvedType.DirectBaseTypes) {
					if (baseTypeReference.FullName == typeFullName) {
						Replace (method, newMethodName);
						return;
					}
				}
			}
		}

		protected override void MigrateMethodInvocation (InvocationExpression invocationExpression, IdentifierExpression target, Identifier method)
		{
			switch (method.Name) {
			case "NSViewGlobalFrameDidChangeNotification":
				if (target == null)
					break;
				MigrateMethodInvocation (target, method, "MonoMac.AppKit.NSView", "GlobalFrameChangedNotification");
				break;
			case "SetShadowWithColor":
				if (target == null)
					break;
				MigrateMethodInvocation (target, method, "MonoMac.CoreGraphics.CGContext", "SetShadow");
				break;
			case "SetRGBStrokeColor":
				if (target == null)
					break;
				MigrateMethodInvocation (target, method, "MonoMac.CoreGraphics.CGContext", "SetStrokeColor");
				break;
			case "SetRGBFillColor":
				if (target == null)
					break;
				MigrateMethodInvocation (target, method, "MonoMac.CoreGraphics.CGContext", "SetFillColor");
				break;
			// These two renames do not depend on the receiver, so they apply even when target is
			// null.
			case "SetSampleBufferDelegateAndQueue":
				Replace (method, "SetSampleBufferDelegateQueue");
				break;
			case "DataUsingEncoding":
				Replace (method, "Encode");
				break;
			}
		}

		protected override void MigrateMemberReference (IdentifierExpression target, Identifier member)
		{
			// A null target skips both the name-based rules and the type-based rules below.
			if (target == null)
				return;

			switch (member.Name) {
			case "NSViewGlobalFrameDidChangeNotification":
				MigrateMethodInvocation (target, member, "MonoMac.AppKit.NSView", "GlobalFrameChangedNotification");
				return;
			case "OutputCompleted":
				MigrateMethodInvocation (target, member, "MonoMac.AudioToolbox.OutputAudioQueue", "BufferCompleted");
				return;
			}

			// Only a type-name receiver reaches these rules; unlike the helper, a variable's type
			// is not tried here.
			var resolvedType = ResolveTypeDefinition (target);
			if (resolvedType == null)
				return;

			switch (resolvedType.FullName) {
			case "MonoMac.AVFoundation.AVCaptureFocusMode":
				// Ordinal, case-sensitive prefix test; for example, ModeLocked becomes Locked by
				// dropping the four characters of Mode.
				if (member.Name.StartsWith ("Mode", StringComparison.Ordinal)) {
					Replace (member, member.Name.Substring (4));
					return;
				}
				break;
			case "MonoMac.AVFoundation.AVMetadataObject":
				// Both parts change, so AVMetadataObject.TypeFace becomes
				// AVMetadataObjectType.Face.
				if (member.Name.StartsWith ("Type", StringComparison.Ordinal)) {
					Replace (target, "AVMetadataObjectType");
					Replace (member, member.Name.Substring (4));
					return;
				}
				break;
			case "MonoMac.CoreFoundation.CFRunLoop":
				switch (member.Name) {
				case "CFDefaultRunLoopMode":
					Replace (member, "ModeDefault");
					return;
				case "CFRunLoopCommonModes":
					Replace (member, "ModeCommon");
					return;
				}
				break;
			}
		}
	}
}
