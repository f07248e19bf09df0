/*
 * Minimal GTK helpers. Gui.Initialize only sets a one-time flag, BinContainer makes a Bin take its
 * size request and allocation from its child, and ActionGroups returns null for every lookup.
 */
#pragma warning disable 1591

namespace Stetic
{
	internal class Gui
	{
		static bool initialized = false;
		
		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;

			}
		}
	}

	internal class BinContainer
	{
		Gtk.Widget child;

		public static BinContainer Attach (Gtk.Bin bin)
		{
			var container = new BinContainer ();
			// The handlers are attached for the bin's lifetime; nothing here detaches them.
			bin.SizeRequested += container.OnSizeRequested;
			bin.SizeAllocated += container.OnSizeAllocated;
			bin.Added += container.OnAdded;
			return container;
		}

		void OnSizeRequested (object sender, Gtk.SizeRequestedArgs args)
		{
			if (child != null)
				args.Requisition = child.SizeRequest ();
		}

		void OnSizeAllocated (object sender, Gtk.SizeAllocatedArgs args)
		{
			if (child != null)
				child.Allocation = args.Allocation;
		}

		void OnAdded (object sender, Gtk.AddedArgs args)
		{
			// Each Added replaces the tracked child, so only the most recently added widget is
			// measured and allocated.
			child = args.Widget;
		}
	}

	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (System.Type type)
		{
			return GetActionGroup (type.FullName);
		}
		
		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
#pragma warning restore 1591
