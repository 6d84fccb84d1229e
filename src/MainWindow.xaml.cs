/*
 * Draws the selected device as an image with one clickable outline per key, lets the user add or
 * remove keys from the selected layer's effect by clicking or drag-boxing, and repaints the
 * outlines from rendered colours. ShowLoadedDevices builds one button per device; clicking one
 * records the selected device id and name, then calls LoadDeviceImage to rebuild the key outlines
 * and ShowProfileLayers to refill the layer list. Key edits read and write SelectedKeys on the
 * layer picked in LayersListBox. Non-keyboard devices store positions in layout 0 rather than key
 * values, and LiveUpdate reads Rendered by the same rule.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using Peripheral_FX.DeviceManager;
using Peripheral_FX.DeviceManager.HidDevices;
using Peripheral_FX.DeviceManager.XmlClasses;
using Peripheral_FX.Engine;
using static Peripheral_FX.Engine.Properties;
using static Peripheral_FX.Engine.Renderer;
using Rectangle = System.Windows.Shapes.Rectangle;
using Path = System.Windows.Shapes.Path;
using Image = System.Windows.Controls.Image;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;

namespace Peripheral_FX
{
	public partial class MainWindow
	{
		#region Devices

		/// <summary>
		/// Reports the number of views the device has through deviceViewCount, then rebuilds
		/// DeviceImageGrid. Every early return puts EnableLivePreview back first, so a failed load
		/// leaves the setting as it found it.
		/// </summary>
		private void LoadDeviceImage(out int deviceViewCount, int deviceView = 0)
		{
			// Store value of Settings.EnableLivePreview then turn off Setting.EnableLivePreview to avoid stack overflows and other weird behaviour.
			var keepValue = Settings.EnableLivePreview;
			Settings.EnableLivePreview = false;

			// The device is matched by display name, not by SelectedDeviceId.
			var device = Engine.Properties.Devices.CorsairDevices.FirstOrDefault(x => x.Name == Engine.Properties.SelectedDeviceName);

			if (device == null)
			{
				Logger.WriteLine(LoggingLevel.Error, "Device image loader failed to determine the selected device.");
				deviceViewCount = 0;
				Settings.EnableLivePreview = keepValue;
				return;
			}

			// The count is set before the image checks below, so the caller still gets it when the
			// image fails to load.
			if (device.view != null)
			{
				deviceViewCount = device.view.Length;
			}
			else
			{
				deviceViewCount = 0;
			}

			string devicePath;
			if (device.Type == DeviceType.Mouse)
			{
				// Only mice use the deviceView argument; every other type draws from layout 0.
				if ((device.view == null || device.view.Length <= deviceView || device.view[deviceView] == null))
				{
					Logger.WriteLine(LoggingLevel.Error, "Couldn't find a View for " + device.Name);
					Settings.EnableLivePreview = keepValue;
					return;
				}
				devicePath = AppDomain.CurrentDomain.BaseDirectory + "Devices\\Corsair\\images\\" + device.view[deviceView].image;
			}
			else
			{
				if (device.layout[0] == null)
				{
					Logger.WriteLine(LoggingLevel.Error, "Couldn't find a Layout for " + device.Name);
					Settings.EnableLivePreview = keepValue;
					return;
				}

				devicePath = AppDomain.CurrentDomain.BaseDirectory + "Devices\\Corsair\\images\\" + device.layout[0].image;
			}

			if (!File.Exists(devicePath))
			{
				Logger.WriteLine(LoggingLevel.Error, "Couldn't find device image: " + devicePath);
				Settings.EnableLivePreview = keepValue;
				return;
			}

			Logger.WriteLine(LoggingLevel.Debug, "Loading device image: " + devicePath);
			// Create source
			BitmapImage bi = new BitmapImage();
			// BitmapImage.StreamSource must be set in a BeginInit/EndInit block
			using (var stream = new FileStream(devicePath, FileMode.Open, FileAccess.Read))
			{
				bi.BeginInit();
				bi.StreamSource = stream;
				// OnLoad reads the whole image during EndInit, so the bitmap stays usable after
				// the using block closes the file.
				bi.CacheOption = BitmapCacheOption.OnLoad;
				bi.EndInit();
			}

			// Mice use the image's pixel size, so view coordinates are taken as pixels; other
			// devices use the logical size from the device data, which the image brush stretches
			// to fill.
			if (device.Type == DeviceType.Mouse)
			{
				DeviceImageGrid.Background = new ImageBrush(bi);
				DeviceImageGrid.Width = bi.PixelWidth;
				DeviceImageGrid.Height = bi.PixelHeight;
			}
			else
			{
				DeviceImageGrid.Background = new ImageBrush(bi);
				DeviceImageGrid.Width = device.logical.width;
				DeviceImageGrid.Height = device.logical.height;
			}

			var images = new List<Path>();
			var sb = new StringBuilder();

			if (device.Type == DeviceType.Mouse)
			{
				foreach (var key in device.view[deviceView].key)
				{
					// A "multi" shape is several closed figures: "new" starts a figure and "end"
					// closes it. For example, points (0,0,new), (10,0), (10,10,end) build "M  0,0
					// L 10,0 L 10,10 Z ".
					if (key.geometry.type != null && key.geometry.type == "multi")
					{
						if (key.geometry.point != null && key.geometry.point.Count() != 0)
						{
							foreach (var item in key.geometry.point)
							{
								if (item.type == "new")
								{
									sb.Append("M ");
								}
								sb.Append(" " + item.x + "," + item.y + " L");
								// Dropping the last character removes the trailing "L", which
								// would otherwise expect another point before the "Z".
								if (item.type == "end")
								{
									sb.Remove(sb.Length - 1, 1);
									sb.Append("Z ");
								}
							}
						}
					}
					else if (key.geometry.type != null && key.geometry.type == "path")
					{
						// "path" entries are taken as ready-made path markup and joined with
						// spaces.
						if (key.geometry.path != null && key.geometry.path.Count() != 0)
						{
							foreach (var item in key.geometry.path)
							{
								sb.Append(item + " ");
							}
						}
					}
					else if (key.geometry.point != null && key.geometry.point.Count() != 0)
					{
						// A plain point list becomes one closed polygon, for example (0,0), (5,0),
						// (5,5) becomes "M 0,0 L 5,0 L 5,5 Z".
						sb.Append("M");
						foreach (var item in key.geometry.point)
						{
							sb.Append(" " + item.x + "," + item.y + " L");
						}
						sb.Remove(sb.Length - 1, 1);
						sb.Append("Z");
					}

					// The fully transparent brushes still count as fills, so the outline receives
					// mouse events while showing nothing. The Tag holds the key name, which the
					// handlers below parse as a Keys value.
					var rect = new Path
					{
						Data = Geometry.Parse(sb.ToString()),
						Fill = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
						Stroke = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
						StrokeThickness = 2,
						Tag = key.name
					};

					images.Add(rect);

					sb.Clear();
				}
			}
			else
			{
				foreach (var key in device.layout[0].key)
				{
					// Keys with no geometry get no outline, so they cannot be clicked or
					// repainted.
					if(key.geometry.Count() != 0)
					{
						sb.Append("M");
						foreach (var item in key.geometry)
						{
							sb.Append(" " + item.x + "," + item.y + " L");
						}
						sb.Remove(sb.Length - 1, 1);
						sb.Append("Z");

						var rect = new Path
						{
							Data = Geometry.Parse(sb.ToString()),
							Fill = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
							Stroke = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
							StrokeThickness = 2,
							Tag = key.name
						};

						images.Add(rect);

						sb.Clear();
					}
				}
			}

			
			// The grid is cleared only after every geometry has been parsed.
			DeviceImageGrid.Children.Clear();
			foreach (var item in images)
			{
				DeviceImageGrid.Children.Add(item);
				item.MouseEnter += DeviceKey_MouseEnter;
				item.MouseLeave += DeviceKey_MouseLeave;
				item.MouseDown += DeviceKey_MouseDown;
				// Live preview is switched off while this runs, so the leave handler gives each
				// new outline its idle 64-alpha fill.
				DeviceKey_MouseLeave(item, null);
			}

			// Put Settings.EnableLivePreview back to it original value now that the device has loaded.
			Settings.EnableLivePreview = keepValue;
		}

		/// <summary>
		/// Button names run Device0, Device1 and so on in HidDevices.Corsair order.
		/// DeviceIcon_Click turns that suffix back into SelectedDeviceId.
		/// </summary>
		private void ShowLoadedDevices()
		{
			DeviceButtons = new ObservableCollection<Button>();
			int deviceCount = 0;

			foreach (var device in Engine.Properties.HidDevices.Corsair)
			{
				var button = new Button
				{
					Content = device.Name ?? "",
					Margin = new Thickness(5, 0, 5, 0),
					Name = String.Format("Device{0}", deviceCount),
				};

				switch (device.Type)
				{
					case DeviceType.Keyboard:
						button.Style = (Style)FindResource("KeyboardButtonStyle");
						break;
					case DeviceType.Mouse:
						button.Style = (Style)FindResource("MouseButtonStyle");
						break;
					case DeviceType.Mousepad:
						button.Style = (Style)FindResource("MousepadButtonStyle");
						break;
					default:
						button.Style = (Style)FindResource("UnknownButtonStyle");
						break;
				}

				DeviceButtons.Add(button);
				button.Click += DeviceIcon_Click;
				deviceCount++;
			}

			// An empty path binds ItemsSource to the collection itself. A new collection is made
			// on every call, so the binding is set again each time.
			var b = new Binding { Path = new PropertyPath(""), Source = DeviceButtons };
			DevicesItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, b);
		}

		/// <summary>
		/// The highlight applies only while live preview is off; otherwise LiveUpdate owns the
		/// fill.
		/// </summary>
		private void DeviceKey_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Settings.EnableLivePreview == false)
			{
				((Path) sender).Fill = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
			}
		}

		/// <summary>
		/// The event args are never read, which lets LoadDeviceImage call this with null.
		/// </summary>
		private void DeviceKey_MouseLeave(object sender, EventArgs e)
		{
			if (Settings.EnableLivePreview == false)
			{
				var rect = (Path) sender;


				// FillBehavior.Stop drops the animated value when the half-second ends, so the
				// 64-alpha base value set below is what remains.
				var fadeOut = new ColorAnimation
				{
					From = Color.FromArgb(128, 255, 255, 255),
					To = Color.FromArgb(64, 255, 255, 255),
					FillBehavior = FillBehavior.Stop,
					BeginTime = TimeSpan.FromSeconds(0),
					Duration = new Duration(TimeSpan.FromSeconds(0.5))
				};

				var fadeOutStoryboard = new Storyboard();
				fadeOutStoryboard.Children.Add(fadeOut);

				Storyboard.SetTarget(fadeOut, rect);
				Storyboard.SetTargetProperty(fadeOut, new PropertyPath("Fill.Color"));

				// A new brush replaces the one set by MouseEnter; the storyboard animates this
				// brush's Color through the "Fill.Color" path.
				rect.Fill = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));
				fadeOutStoryboard.Begin();
			}
		}

		/// <summary>
		/// Clicking sets the key to a fixed state rather than flipping it.
		/// </summary>
		private void DeviceKey_MouseDown(object sender, MouseEventArgs e)
		{
			var thisKey = (Path)sender;
			Console.WriteLine(thisKey.Tag);

			// Null: Leaves the key unchanged
			// True: Always adds
			// False: Always removes
			bool? add;
			// Left is checked first, so holding both buttons adds.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				add = true;
			}
			else if (e.RightButton == MouseButtonState.Pressed)
			{
				add = false;
			}
			else
			{
				add = null;
			}

			DeviceKey_ToggleState(thisKey, add);
		}

		/// <summary>
		/// Does nothing when no layer is selected. When the key is already in the requested state,
		/// or add is null, it returns without writing SelectedKeys.
		/// </summary>
		private void DeviceKey_ToggleState(Path thisKey, bool? add)
		{
			if (LayersListBox.SelectedIndex != -1)
			{
				var dev = Engine.Properties.Renderer.Devices.FirstOrDefault(x => x.Device.Name == Engine.Properties.SelectedDeviceName);
				// Changes go to a copy, and the layer only sees them when the array is assigned
				// back at the end.
				var list = dev.Profile.Layer[LayersListBox.SelectedIndex].Effect.SelectedKeys.ToList();

				Keys thisKeyId;
				if (Enum.TryParse(thisKey.Tag.ToString(), out thisKeyId))
				{
					// Selections on every device but a keyboard store the key's position in layout 0,
					// not its Keys value; keyboards store the Keys value itself. LiveUpdate reads
					// Rendered by the same rules.
					if (Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].Type != DeviceType.Keyboard)
					{
						int selectedIndex = Array.FindIndex(Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].layout[0].key, x => x.id == (int)thisKeyId);

						// For example, if layout[0].key[3] has the id of the clicked key, the
						// value 3 is added or removed.
						if (list.Contains(selectedIndex) && add == false)
						{
							list.Remove(selectedIndex);
						}
						else if (!list.Contains(selectedIndex) && add == true)
						{
							list.Add(selectedIndex);
						}
						else
						{
							return;
						}
					}
					else
					{
						if (list.Contains((int)thisKeyId) && add == false)
						{
							list.Remove((int)thisKeyId);
						}
						else if (!list.Contains((int)thisKeyId) && add == true)
						{
							list.Add((int)thisKeyId);
						}
						else
						{
							return;
						}
						
					}

					// A new array is assigned rather than edited in place, so the layer's
					// SelectedKeys property setter runs.
					dev.Profile.Layer[LayersListBox.SelectedIndex].Effect.SelectedKeys = list.ToArray();
				}
				else
				{
					Logger.WriteLine(LoggingLevel.Debug, "Failed to find key: " + thisKey.Tag);
					return;
				}
			}
		}


		// Updates the displayed key colours from the rendered device.
		public void LiveUpdate(RenderDevice dev)
		{
			// Halves the rendered alpha so the device image shows through. For a mouse pixel with
			// alpha 255, (byte)(255 * 0.5) gives 127.
			double alpha = 0.5;

			foreach (var item in DeviceImageGrid.Children)
			{
				if (item.GetType() == typeof(Path))
				{
					// Outlines whose Tag is not a Keys name get id -1 and are skipped.
					bool isKey = Enum.TryParse(((Path)item).Tag.ToString(), out Keys keyId);
					int id = isKey ? (int)keyId : -1;

					if (id != -1)
					{
						var rect = (Path)item;
						if (dev.Device.Type == DeviceType.Keyboard)
						{
							// Keyboard Rendered arrays are indexed by Keys value. Any lookup
							// failure logs a warning and ends the whole update, leaving later
							// outlines with their old colours.
							try
							{
								rect.Fill = new SolidColorBrush(dev.Rendered[id].Color.AlphaMod(alpha));
							}
							catch (Exception e)
							{
								Logger.WriteLine(LoggingLevel.Warning, $"Failed to find key {id} in the device {dev.Device.Name} of type {dev.Device.Type}: {e.Message}");
								return;
							}
							
						}
						else if (dev.Device.Type == DeviceType.Mouse || dev.Device.Type == DeviceType.Mousepad || dev.Device.Type == DeviceType.HeadsetStand)
						{
							// Mice, mousepads and headset stands index Rendered by position in
							// layout 0, matching what DeviceKey_ToggleState stores; other device
							// types are never repainted here.
							int index = Array.FindIndex(Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].layout[0].key, x => x.id == id);
							if (index != -1)
							{
								var corsairKey = Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].layout[0].key[index];
								var pixel = dev.Rendered[index];
								// The outline is painted only when its Tag matches that key's name
								// in the layout.
								if (rect.Tag.ToString() == corsairKey.name)
								{
									rect.Fill = new SolidColorBrush(new Pixel.LColor((byte)(pixel.Color.Alpha * alpha), pixel.Color.Red, pixel.Color.Green, pixel.Color.Blue));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// SelectedDeviceId is worked out from the button name's position in HidDevices.Corsair,
		/// but later code uses it to index Devices.CorsairDevices.
		/// </summary>
		private void DeviceIcon_Click(object sender, EventArgs e)
		{
			var found = DeviceButtons.First(x => x.Name == ((Button)sender).Name);
			if (found != null)
			{
				// "Device" is six characters, so Substring(6) leaves the number; "Device2" gives
				// 2.
				Engine.Properties.SelectedDeviceId = Int32.Parse(found.Name.Substring(6, found.Name.Length - 6));
				Engine.Properties.SelectedDeviceName = found.Content.ToString();

				int deviceViewCount;
				LoadDeviceImage(out deviceViewCount);

				var selectedHid = Engine.Properties.HidDevices.Corsair.First(x => x.Name == (string)((Button)sender).Content);
				if (selectedHid.Type == DeviceType.Mouse)
				{
					DeviceViewChangeGrid.Visibility = Visibility.Visible;
					// At most three view buttons exist, and each is enabled only when its view
					// exists. A count above 3 matches no case and leaves the buttons as they were.
					switch (deviceViewCount)
					{
						case 0:
							DeviceViewButton1.IsEnabled = false;
							DeviceViewButton2.IsEnabled = false;
							DeviceViewButton3.IsEnabled = false;
							break;
						case 1:
							DeviceViewButton1.IsEnabled = true;
							DeviceViewButton2.IsEnabled = false;
							DeviceViewButton3.IsEnabled = false;
							break;
						case 2:
							DeviceViewButton1.IsEnabled = true;
							DeviceViewButton2.IsEnabled = true;
							DeviceViewButton3.IsEnabled = false;
							break;
						case 3:
							DeviceViewButton1.IsEnabled = true;
							DeviceViewButton2.IsEnabled = true;
							DeviceViewButton3.IsEnabled = true;
							break;
					}
				}
				else
				{
					DeviceViewChangeGrid.Visibility = Visibility.Hidden;
				}

				// Clearing the layer selection and its panels stops them showing the previous
				// device's layer.
				LayersListBox.SelectedIndex = -1;
				LayerPropertiesGrid.Children.Clear();
				LayerEffectGrid.Children.Clear();
				ColorSettingsGrid.Children.Clear();
				ShowProfileLayers();

			}
		}
		#endregion
		#region Drag Selection
		/// <summary>
		/// Starts a box selection only when a layer is selected. It saves the layer's keys as they
		/// were before the drag in DeviceMouseDownOriginalKeys.
		/// </summary>
		private void DeviceImageGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (LayersListBox.SelectedIndex != -1)
			{
				var dev = Engine.Properties.Renderer.Devices.FirstOrDefault(x => x.Device.Name == Engine.Properties.SelectedDeviceName);

				DeviceMouseDownOriginalKeys = dev.Profile.Layer[LayersListBox.SelectedIndex].Effect.SelectedKeys.ToList();

				DeviceMouseDown = true;

				// The visible box is placed in DeviceDisplayGrid coordinates. The hidden box is
				// placed in DeviceImageGrid coordinates, the space the key outlines are drawn in.
				DeviceMouseDownPoint = e.GetPosition(DeviceDisplayGrid);

				Canvas.SetLeft(DeviceSelectionBox, DeviceMouseDownPoint.X);
				Canvas.SetTop(DeviceSelectionBox, DeviceMouseDownPoint.Y);

				DeviceSelectionBox.Width = 0;
				DeviceSelectionBox.Height = 0;
				DeviceSelectionBox.Visibility = Visibility.Visible;

				DeviceMouseDownPointHidden = e.GetPosition(DeviceImageGrid);

				Canvas.SetLeft(DeviceSelectionBoxHidden, DeviceMouseDownPointHidden.X);
				Canvas.SetTop(DeviceSelectionBoxHidden, DeviceMouseDownPointHidden.Y);

				DeviceSelectionBoxHidden.Width = 0;
				DeviceSelectionBoxHidden.Height = 0;

				// Capturing the mouse keeps move and up events arriving here even when the pointer
				// leaves the grid mid-drag.
				DeviceDisplayGrid.CaptureMouse();
			}
		}

		/// <summary>
		/// Only the visible box is hidden; the hidden box keeps its last size until the next
		/// mouse-down resets it to zero.
		/// </summary>
		private void DeviceImageGrid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			DeviceMouseDown = false;
			DeviceDisplayGrid.ReleaseMouseCapture();
			DeviceSelectionBox.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Both boxes are redrawn from the start point and the current point. The left edge is
		/// always the smaller coordinate, so widths stay positive: a press at X=50 dragged to X=20
		/// gives Left 20 and Width 30.
		/// </summary>
		private void DeviceImageGrid_MouseMove(object sender, MouseEventArgs e)
		{
			if (DeviceMouseDown)
			{
				var mouseMovePoint = e.GetPosition(DeviceDisplayGrid);
				var mouseMovePointHidden = e.GetPosition(DeviceImageGrid);

				if (DeviceMouseDownPoint.X < mouseMovePoint.X)
				{
					Canvas.SetLeft(DeviceSelectionBox, DeviceMouseDownPoint.X);
					DeviceSelectionBox.Width = mouseMovePoint.X - DeviceMouseDownPoint.X;

					Canvas.SetLeft(DeviceSelectionBoxHidden, DeviceMouseDownPointHidden.X);
					DeviceSelectionBoxHidden.Width = mouseMovePointHidden.X - DeviceMouseDownPointHidden.X;
				}
				else
				{
					Canvas.SetLeft(DeviceSelectionBox, mouseMovePoint.X);
					DeviceSelectionBox.Width = DeviceMouseDownPoint.X - mouseMovePoint.X;

					Canvas.SetLeft(DeviceSelectionBoxHidden, mouseMovePointHidden.X);
					DeviceSelectionBoxHidden.Width = DeviceMouseDownPointHidden.X - mouseMovePointHidden.X;
				}

				if (DeviceMouseDownPoint.Y < mouseMovePoint.Y)
				{
					Canvas.SetTop(DeviceSelectionBox, DeviceMouseDownPoint.Y);
					DeviceSelectionBox.Height = mouseMovePoint.Y - DeviceMouseDownPoint.Y;

					Canvas.SetTop(DeviceSelectionBoxHidden, DeviceMouseDownPointHidden.Y);
					DeviceSelectionBoxHidden.Height = mouseMovePointHidden.Y - DeviceMouseDownPointHidden.Y;
				}
				else
				{
					Canvas.SetTop(DeviceSelectionBox, mouseMovePoint.Y);
					DeviceSelectionBox.Height = DeviceMouseDownPoint.Y - mouseMovePoint.Y;

					Canvas.SetTop(DeviceSelectionBoxHidden, mouseMovePointHidden.Y);
					DeviceSelectionBoxHidden.Height = DeviceMouseDownPointHidden.Y - mouseMovePointHidden.Y;
				}

				// As with a single click, the left button adds, the right button removes, and
				// neither leaves keys unchanged.
				bool? inputMode;
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					inputMode = true;
				}
				else if (e.RightButton == MouseButtonState.Pressed)
				{
					inputMode = false;
				}
				else
				{
					inputMode = null;
				}

				// Runs on every move while the button is held, so the selection follows the box as
				// it grows or shrinks.
				ToggleKeysInSelection(inputMode);
			}
		}
		#endregion
	}
}
