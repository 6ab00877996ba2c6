/*
 * Works out how a connected "R3X" device is handled. The code asks the device for its mode. In
 * bootloader mode this dispatcher keeps the device itself and shows firmware update pages.
 * Otherwise it reads the bootloader version and hands the device to a version-specific R3X.dll in
 * the app directory, and offers a firmware update when that DLL is missing or gives no handler. A
 * process-wide AssemblyResolve handler loads dependencies from embedded resources. Static state
 * (DeviceManager, scale, LanguageDict and the assembly caches) is shared by all instances.
 * OnConnectionChanged clears that state and raises Finished once the device disconnects.
 */
using Plugin.communication;
using Plugin.device;
using R3X_Dispatcher.communication;
using R3X_Dispatcher.communication.messages;
using R3X_Dispatcher.pages;
using R3X_Dispatcher.util;
using STHControls;
using STHControls.dialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace R3X_Dispatcher
{
	[Serializable]
	class DeviceDispatcher : IPluginDeviceHandlerResult, IPluginDeviceHandler
	{
		/// <summary>
		/// Guards the registration flag and both assembly caches, so resolves and device DLL loads
		/// on different threads never change the dictionaries at the same time.
		/// </summary>
		private static readonly object AssemblyResolverLock = new object();
		/// <summary>
		/// Case-insensitive cache keyed by both the requested and the actual full name. Its
		/// assemblies are also searched for further embedded dependencies.
		/// </summary>
		private static readonly Dictionary<string, Assembly> ResolvedEmbeddedAssemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
		private static bool AssemblyResolverRegistered = false;
		public static ResourceDictionary LanguageDict { get; private set; } = null;

		[Serializable]
		public class DeviceInterfaceImpl : IPluginDevice
		{
			public string Name { get; set; }
			public IDeviceCommunication Connection { get; set; }
			public string Language { get; set; }
		}

		public event EventHandler Finished;

		/// <summary>
		/// Counts only assemblies newly loaded with LoadFrom, not ones found already loaded.
		/// </summary>
		public static int DeviceDLLLoadCount { get; private set; } = 0;
		/// <summary>
		/// Keyed by the full path of each device DLL, so every version folder's DLL is loaded at
		/// most once.
		/// </summary>
		public static Dictionary<string, Assembly> DeviceDLLLoaded { get; private set; } = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
		public static IPluginDeviceManager DeviceManager { get; private set; }

		/// <summary>
		/// The host's "scale" percentage divided by 100, e.g. "125" gives 1.25. It is passed to
		/// STHControlManager.SCALE when the text resources load.
		/// </summary>
		public static double scale = 1.0;

		public DeviceDispatcher()
		{
			// The flag checked in EnsureAssemblyResolver keeps the handler to one registration
			// however many instances are created.
			EnsureAssemblyResolver();
		}

		public IPluginDeviceHandlerResult handleDevice(IPluginDeviceManager deviceManager, IPluginDevice device)
		{
			// Runs before the name check, so the scale is updated for every device passed in.
			scale = (Convert.ToDouble(deviceManager.getData()["scale"]) / 100);
			DeviceManager = deviceManager;
			// Any device not named "R3X" gets null back.
			if (device.Name == "R3X")
			{
				try
				{
					loadTextResources(deviceManager);

					R3XDevice.getInstance().open(device.Connection);
					deviceManager.setData("launcher_type", "DEVICEMANAGER");
					// A response is accepted only if its messageID echoes the request. A null or
					// different reply falls through to dispose(true) and returns null.
					Message response = R3XDevice.getInstance().sendMessageAndReceive(BootloaderDeviceModeMessage.GETDEVICEMODE, null);
					if (response != null && response.messageID == BootloaderDeviceModeMessage.GETDEVICEMODE)
					{
						BootloaderDeviceModeMessage deviceModeResponse = new BootloaderDeviceModeMessage(response.data);
						// In bootloader mode the device stays with this dispatcher, and getWindow
						// serves the update pages. Watching the connection lets it clean up once
						// the device drops.
						if (deviceModeResponse.devicemode == (int)BootloaderDeviceModeMessage.DEVICEMODE.BOOTLOADER)
						{
							attachConnectionChanged();
							DeviceManager = deviceManager;
							return this;
						}

						response = R3XDevice.getInstance().sendMessageAndReceive(BootloaderVersionMessage.GETVERSION, null);
						if (response != null)
						{
							if (response.messageID == BootloaderVersionMessage.GETVERSION)
							{
								BootloaderVersionMessage bootLoaderResponse = new BootloaderVersionMessage(response.data);
								// E.g. major 1, minor 4, patch 2 gives "1.4.2", which leads to
								// app_dir/R3X/1.4.2/R3X.dll.
								string version_string = bootLoaderResponse.major + "." + bootLoaderResponse.minor + "." + bootLoaderResponse.patch;
								string r3xdll_file = Path.Combine(Path.Combine(Path.Combine(deviceManager.getData()["app_dir"], "R3X"), version_string), "R3X.dll");
								if (!File.Exists(r3xdll_file))
								{
									return handleUnsupportedFirmware(deviceManager, version_string);
								}

								Assembly device_dll_assembly = loadDeviceDllAssembly(r3xdll_file);
								IPluginDeviceHandler plugin = createDevicePlugin(device_dll_assembly);

								// The singleton is disposed before the loaded plugin handles the
								// device. handleUnknownFirmware reopens it on the same connection
								// if it has to fall back.
								R3XDevice.dispose(false);

								IPluginDeviceHandlerResult result = null;
								if (plugin != null)
								{
									result = plugin.handleDevice(deviceManager, device);
								}
								// Reached when no handler type could be created or the plugin
								// returned null. The user is then offered a firmware update.
								if (result == null)
								{
									result = handleUnknownFirmware(deviceManager, device, version_string);
								}
								return result;
							}
						}
					}
					// Reached when a response is missing or carries an unexpected messageID.
					R3XDevice.dispose(true);
				}
				catch (Exception ex)
				{
					ErrorLogger.write(ex, "Error handling device");
					R3XDevice.dispose(true);
				}
			}
			return null;
		}

		public bool showMainMenuItems()
		{
			return true;
		}

		public UserControl getWindow()
		{
			UserControl resultWindow = null;
			// If host data holds a firmware file name under r3x_firmwareupdate, the update page
			// opens with it and the entry is set to empty. Otherwise the selection page is shown.
			if(DeviceManager.getData().ContainsKey("r3x_firmwareupdate"))
			{
				string filename = DeviceManager.getData()["r3x_firmwareupdate"];
				DeviceManager.setData("r3x_firmwareupdate", "");
				resultWindow = new FirmwareUpdate(filename);
			}
			else
			{
				resultWindow = new FirmwareUpdateSelection();
			}
			return resultWindow;
		}

		public string getDeviceName()
		{
			return "R3X";
		}

		private void OnConnectionChanged(object sender, EventArgs args)
		{
			Dispatcher dispatcher = null;
			// If Application.Current is null, the handler simply runs on the thread that raised
			// the event.
			if (Application.Current != null)
			{
				dispatcher = Application.Current.Dispatcher;
			}

			// The event may come from a non-UI thread. The handler re-enters itself asynchronously
			// on the UI dispatcher, so the teardown below always runs there.
			if (dispatcher != null && !dispatcher.CheckAccess())
			{
				dispatcher.BeginInvoke(new Action(() =>
				{
					OnConnectionChanged(sender, args);
				}));
				return;
			}

			try
			{
				// A device that is still connected needs no teardown. An exception from the check
				// counts as disconnected.
				if (R3XDevice.getInstance().connected())
				{
					return;
				}
			}
			catch
			{
			}

			// Unsubscribing first means events raised while the device is disposed no longer reach
			// this handler. The host is then allowed to close and the shared manager is cleared.
			detachConnectionChanged();
			if (DeviceManager != null)
			{
				DeviceManager.allowClose();
			}
			DeviceManager = null;
			R3XDevice.dispose(true);
			// Finished is cleared before it is invoked, so subscribers are notified only once even
			// if this path runs again.
			EventHandler handler = Finished;
			Finished = null;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void loadTextResources(IPluginDeviceManager deviceManager)
		{
			// The synchronous Invoke builds the ResourceDictionary and sets up STHControlManager
			// on the main window's thread before the device is queried.
			deviceManager.getMainWindow().Dispatcher.Invoke(new Action(() =>
			{
				LanguageDict = new ResourceDictionary();
				// The locale picks res/lang/<locale>.xaml inside this assembly, e.g. "deutsch"
				// loads deutsch.xaml.
				LanguageDict.Source = new Uri("pack://application:,,,/R3X Dispatcher;component/res/lang/" + deviceManager.getData()["locale"] + ".xaml", UriKind.RelativeOrAbsolute);
				// Only "deutsch" maps to "de". Any other locale sets up the controls in English.
				STHControlManager.init((deviceManager.getData()["locale"] == "deutsch") ? "de" : "en", null);
				if (!STHControlManager.RESOURCES.MergedDictionaries.Contains(LanguageDict))
				{
					STHControlManager.RESOURCES.MergedDictionaries.Add(LanguageDict);
				}
				STHControlManager.SCALE = scale;
			}));
		}

		/// <summary>
		/// Used when no R3X.dll exists for the version. If the user agrees, START_BOOTLOADER is
		/// sent over the still-open connection and the dispatcher keeps the device. If the user
		/// declines, the device is disposed.
		/// </summary>
		private IPluginDeviceHandlerResult handleUnsupportedFirmware(IPluginDeviceManager launcher, string version)
		{
			if (askUpdateFirmware(launcher, version))
			{
				R3XDevice.getInstance().sendMessage(BootloaderDeviceModeMessage.START_BOOTLOADER, null);
				attachConnectionChanged();
				DeviceManager = launcher;
				return this;
			}
			else
			{
				R3XDevice.dispose(true);
				return null;
			}
		}

		/// <summary>
		/// Here the singleton was already disposed before delegating, so it is reopened on the
		/// device's connection before START_BOOTLOADER is sent. Declining returns null.
		/// </summary>
		private IPluginDeviceHandlerResult handleUnknownFirmware(IPluginDeviceManager launcher, IPluginDevice device, string version)
		{
			if (askUpdateFirmware(launcher, version))
			{
				R3XDevice.getInstance().open(device.Connection);
				R3XDevice.getInstance().sendMessage(BootloaderDeviceModeMessage.START_BOOTLOADER, null);
				attachConnectionChanged();
				DeviceManager = launcher;
				return this;
			}
			else
			{
				return null;
			}
		}

		/// <summary>Asks on the main window's thread whether the firmware shall be updated (handleDevice runs on a worker thread).</summary>
		private static bool askUpdateFirmware(IPluginDeviceManager launcher, string version)
		{
			return launcher.getMainWindow().Dispatcher.Invoke(() =>
			{
				// The language dictionary is merged into the window's resources so FindResource
				// can find the texts.
				QuestionWindow question = new QuestionWindow() { Resources = { MergedDictionaries = { LanguageDict } } };
				question.Title = (string)question.FindResource("NOT_SUPPORTED_UPDATEFIRMWARE_TITLE");
				// E.g. version "1.4.2" replaces every $VERSION$ in the text.
				question.Text = ((string)question.FindResource("NOT_SUPPORTED_UPDATEFIRMWARE_TEXT")).Replace("$VERSION$", version);
				question.Owner = launcher.getMainWindow();
				// Closing the dialog without a result counts as no.
				return question.ShowDialog().GetValueOrDefault();
			});
		}

		/// <summary>
		/// Returns the first concrete IPluginDeviceHandler type that can be created without
		/// arguments. A type whose construction throws is logged and skipped. Returns null if none
		/// works.
		/// </summary>
		private IPluginDeviceHandler createDevicePlugin(Assembly device_dll_assembly)
		{
			foreach (Type t in getTypesFromAssembly(device_dll_assembly))
			{
				if (t == null || t.IsInterface || t.IsAbstract || !typeof(IPluginDeviceHandler).IsAssignableFrom(t))
				{
					continue;
				}
				try
				{
					object mainobj = Activator.CreateInstance(t);
					if (mainobj is IPluginDeviceHandler)
					{
						return (IPluginDeviceHandler)mainobj;
					}
				}
				catch (Exception ex)
				{
					ErrorLogger.write(ex, "Error creating device plugin type: " + t.FullName);
				}
			}
			return null;
		}

		/// <summary>
		/// When some types fail to load, each loader exception is logged and only the types that
		/// did load are returned, so plugin discovery can go on.
		/// </summary>
		private Type[] getTypesFromAssembly(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				foreach (var loaderException in ex.LoaderExceptions)
				{
					if (loaderException != null)
					{
						ErrorLogger.write(loaderException, "Error loading type from assembly: " + assembly.FullName);
					}
				}

				List<Type> loaded_types = new List<Type>();
				foreach (Type t in ex.Types)
				{
					if (t != null)
					{
						loaded_types.Add(t);
					}
				}
				return loaded_types.ToArray();
			}
		}

		private void attachConnectionChanged()
		{
			// Removing before adding keeps at most one subscription even when attach runs more
			// than once.
			R3XDevice.getInstance().ConnectionStateChanged -= OnConnectionChanged;
			R3XDevice.getInstance().ConnectionStateChanged += OnConnectionChanged;
		}

		private void detachConnectionChanged()
		{
			try
			{
				R3XDevice.getInstance().ConnectionStateChanged -= OnConnectionChanged;
			}
			catch
			{
			}
		}

		private static void EnsureAssemblyResolver()
		{
			lock (AssemblyResolverLock)
			{
				if (AssemblyResolverRegistered)
				{
					return;
				}

				AppDomain.CurrentDomain.AssemblyResolve += resolveAssembly;
				AssemblyResolverRegistered = true;
			}
		}

		private static Assembly resolveAssembly(object sender, ResolveEventArgs args)
		{
			if (args == null || string.IsNullOrEmpty(args.Name))
			{
				return null;
			}

			try
			{
				// An already-loaded assembly with the exact full name is returned first, so no
				// second copy is loaded.
				Assembly loaded = getAlreadyLoadedAssembly(args.Name);
				if (loaded != null)
				{
					return loaded;
				}

				// E.g. "Foo.Bar, Version=..." becomes "Foo.Bar.dll". Manifest resources whose
				// names end with it match, ignoring case.
				string requested_assembly_name = new AssemblyName(args.Name).Name + ".dll";
				lock (AssemblyResolverLock)
				{
					if (ResolvedEmbeddedAssemblies.ContainsKey(args.Name))
					{
						return ResolvedEmbeddedAssemblies[args.Name];
					}

					Assembly resolved = null;

					Assembly current_assembly = typeof(DeviceDispatcher).Assembly;
					resolved = resolveAssemblyFromResource(current_assembly, requested_assembly_name, args.Name);
					if (resolved != null)
					{
						return resolved;
					}

					// Search order: this assembly, then the requesting assembly, then the loaded
					// device DLLs, then assemblies resolved earlier from resources.
					if (args.RequestingAssembly != null && !object.ReferenceEquals(args.RequestingAssembly, current_assembly))
					{
						resolved = resolveAssemblyFromResource(args.RequestingAssembly, requested_assembly_name, args.Name);
						if (resolved != null)
						{
							return resolved;
						}
					}

					// Copies are iterated because resolveAssemblyFromResource adds to
					// ResolvedEmbeddedAssemblies. A load can also start nested resolves on the
					// same thread, which the reentrant lock allows.
					foreach (Assembly dll_loaded in new List<Assembly>(DeviceDLLLoaded.Values))
					{
						resolved = resolveAssemblyFromResource(dll_loaded, requested_assembly_name, args.Name);
						if (resolved != null)
						{
							return resolved;
						}
					}

					foreach (Assembly embedded_assembly in new List<Assembly>(ResolvedEmbeddedAssemblies.Values))
					{
						resolved = resolveAssemblyFromResource(embedded_assembly, requested_assembly_name, args.Name);
						if (resolved != null)
						{
							return resolved;
						}
					}
				}
			}
			catch (Exception)
			{
			}

			// Reached when nothing matched or a step threw. Returning null leaves the runtime to
			// report the failed load.
			return null;
		}

		private static Assembly resolveAssemblyFromResource(Assembly source_assembly, string resource_name, string requested_full_name)
		{
			if (source_assembly == null)
			{
				return null;
			}

			// The first resource whose name ends with the file name wins, e.g.
			// "Some.Namespace.Foo.Bar.dll".
			string resource_name_in_assembly = Array.Find(source_assembly.GetManifestResourceNames(), element => element.EndsWith(resource_name, StringComparison.OrdinalIgnoreCase));
			if (resource_name_in_assembly == null)
			{
				return null;
			}

			using (Stream stream = source_assembly.GetManifestResourceStream(resource_name_in_assembly))
			{
				if (stream == null)
				{
					return null;
				}

				byte[] data = null;
				using (BinaryReader reader = new BinaryReader(stream))
				{
					// The whole stream is read into memory, and Assembly.Load(byte[]) loads it
					// from those bytes.
					data = reader.ReadBytes((int)stream.Length);
				}

				Assembly loaded = Assembly.Load(data);
				// Cached under both the requested and the actual full name, so later requests by
				// either name hit the cache.
				ResolvedEmbeddedAssemblies[requested_full_name] = loaded;
				if (!ResolvedEmbeddedAssemblies.ContainsKey(loaded.FullName))
				{
					ResolvedEmbeddedAssemblies.Add(loaded.FullName, loaded);
				}
				return loaded;
			}
		}

		private static Assembly loadDeviceDllAssembly(string dll_file)
		{
			// The normalized full path is the key, so different relative spellings of one file
			// share a single entry.
			string full_dll_file = Path.GetFullPath(dll_file);

			lock (AssemblyResolverLock)
			{
				if (DeviceDLLLoaded.ContainsKey(full_dll_file))
				{
					return DeviceDLLLoaded[full_dll_file];
				}

				// A DLL already loaded another way, by identity or file location, is recorded and
				// reused without being counted.
				Assembly loaded = getAlreadyLoadedAssemblyFromFile(full_dll_file);
				if (loaded != null)
				{
					DeviceDLLLoaded.Add(full_dll_file, loaded);
					return loaded;
				}

				Assembly assembly = Assembly.LoadFrom(full_dll_file);
				DeviceDLLLoaded.Add(full_dll_file, assembly);
				DeviceDLLLoadCount++;
				return assembly;
			}
		}

		private static Assembly getAlreadyLoadedAssembly(string full_assembly_name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
				{
					continue;
				}

				if (string.Equals(assembly.FullName, full_assembly_name, StringComparison.OrdinalIgnoreCase))
				{
					return assembly;
				}
			}

			return null;
		}

		private static Assembly getAlreadyLoadedAssemblyFromFile(string full_dll_file)
		{
			// Reads the file's identity without loading it.
			AssemblyName dll_assembly_name = AssemblyName.GetAssemblyName(full_dll_file);

			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
				{
					continue;
				}

				if (string.Equals(assembly.FullName, dll_assembly_name.FullName, StringComparison.OrdinalIgnoreCase))
				{
					return assembly;
				}

				// If GetFullPath throws on an assembly's Location, the empty catch skips that
				// assembly.
				try
				{
					if (string.Equals(Path.GetFullPath(assembly.Location), full_dll_file, StringComparison.OrdinalIgnoreCase))
					{
						return assembly;
					}
				}
				catch
				{
				}
			}

			return null;
		}
	}
}
