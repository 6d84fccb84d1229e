/*
 * Runs the profile and layer side of the main window: it lists the profile XML files in the
 * Profiles folder under the application base directory, and it creates, loads, saves, reloads and
 * deletes those profiles. It also edits the layers of the selected device in the current profile.
 * Profiles are held in the observable Profiles collection, which is bound to the profile list and
 * to two settings combo boxes. Layers are shown by binding LayersListBox to the Layer list of the
 * render device whose name matches the selected device, and that device is cached in
 * SelectedRenderDevice. Selecting a layer rebuilds the three property panels, and profile loads,
 * profile deletions and layer deletions clear those panels first. Key selection with the selection
 * box, drag reordering of layers, the live preview toggle and the debug panel toggle complete the
 * window.
 */
using Microsoft.Win32;
using Peripheral_FX.DeviceManager.XmlClasses;
using Peripheral_FX.Engine;
using Peripheral_FX.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static Peripheral_FX.Engine.Renderer;


namespace Peripheral_FX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Menu Events
        /// <summary>
        /// Recomputes the selected layer's key list from the selection box. When add is true, keys
        /// inside the box are added; when it is false, they are removed. A key outside the box
        /// falls back on whether it is listed in DeviceMouseDownOriginalKeys, so shrinking the box
        /// undoes this method's own changes and leaves keys in that list alone. A null add or no
        /// selected layer changes nothing.
        /// </summary>
        private void ToggleKeysInSelection(bool? add)
        {
            if (add == null) return;
            if (LayersListBox.SelectedIndex == -1) return; //No layer selected, return
            // Holds the IDs of the keys inside the box on this call; the second loop compares
            // every key against it.
            List<int> SelectedKeys = new List<int>();

            //Get the edges of the selection box
            double selectionTop = Canvas.GetTop(DeviceSelectionBoxHidden);
            double selectionLeft = Canvas.GetLeft(DeviceSelectionBoxHidden);
            double selectionBottom = selectionTop + DeviceSelectionBoxHidden.Height;
            double selectionRight = selectionLeft + DeviceSelectionBoxHidden.Width;

            foreach (System.Windows.Shapes.Path key in DeviceImageGrid.Children)
            {
                // The center is the bottom minus half the height; for example, top 10 and bottom
                // 30 give a center of 20, and the horizontal center is found the same way.
                double keyVerticalCenter = key.Data.Bounds.Bottom - ((key.Data.Bounds.Bottom - key.Data.Bounds.Top) / 2);
                double keyHorizontalCenter = key.Data.Bounds.Right - ((key.Data.Bounds.Right - key.Data.Bounds.Left) / 2);

                // In whole-key mode all four key bounds must lie strictly inside the box, so a key
                // whose edge lies exactly on the box edge is left out.
                if (Engine.Properties.DeviceSelectionSelectWholeKey) //Add keys based on whole keys
                {
                    if (key.Data.Bounds.Top > selectionTop && key.Data.Bounds.Left > selectionLeft &&
                        key.Data.Bounds.Bottom < selectionBottom && key.Data.Bounds.Right < selectionRight)
                    {
                        //Key is in the confines of the selection box
                        if (Enum.TryParse(key.Tag.ToString(), out Engine.Keys myKey))
                        {
                            //Get the key index based on key type if it is a keyboard or mouse (Where we would use the layout id such as the G mental logo or the scroll wheel if it was rendered)
                            int myKeyID = (Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].Type == DeviceType.Keyboard)
                                            ? (int)myKey :
                                            Array.FindIndex(Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].layout[0].key, x => x.id == (int)myKey);

                            // For a keyboard the ID is the enum value itself; for other devices it
                            // is the position, in the first layout's key array, of the entry whose
                            // id equals that value, or -1 when no entry matches.
                            SelectedKeys.Add(myKeyID);
                        }
                    }
                }
                else //Add keys based on the center of the keys inside of the box
                {
                    // In center mode only the center has to be inside the box; with the box from
                    // 15 to 90 vertically, a key centered at 20 counts even when half of it is
                    // outside.
                    if ((keyVerticalCenter > selectionTop) && (keyHorizontalCenter > selectionLeft) &&
                        (keyVerticalCenter < selectionBottom) && (keyHorizontalCenter < selectionRight))
                    {
                        //Key is in the confines of the selection box
                        if (Enum.TryParse(key.Tag.ToString(), out Engine.Keys myKey))
                        {
                            //Get the key index based on key type if it is a keyboard or mouse (Where we would use the layout id such as the G mental logo or the scroll wheel if it was rendered)
                            int myKeyID = (Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].Type == DeviceType.Keyboard)
                                            ? (int)myKey :
                                            Array.FindIndex(Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].layout[0].key, x => x.id == (int)myKey);

                            SelectedKeys.Add(myKeyID);
                        }
                    }
                }
            }

            // The layer is found by the list box's selected index, which works because
            // LayersListBox is bound to this device's Layer list in the same order.
            Renderer.RenderDevice renderDevice = Engine.Properties.Renderer.Devices.FirstOrDefault(x => x.Device.Name == Engine.Properties.SelectedDeviceName);

            // ToList makes a working copy; the layer gets a new array only at the end.
            List<int> UpdatedLayerKeys = renderDevice.Profile.Layer[LayersListBox.SelectedIndex].Effect.SelectedKeys.ToList();

            //Update the profile, and render devices
            foreach (System.Windows.Shapes.Path key in DeviceImageGrid.Children)
            {
                // This loop visits every key on the image, not just the ones in the box, so keys
                // that the box has left since the previous call are reconsidered.
                if (Enum.TryParse(key.Tag.ToString(), out Engine.Keys myKey))
                {
                    //Get the key index based on key type if it is a keyboard or mouse (Where we would use the layout id such as the G mental logo on the mouse or the scroll wheel if it was rendered)
                    int myKeyID = (Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].Type == DeviceType.Keyboard)
                                    ? (int)myKey : Array.FindIndex(Engine.Properties.Devices.CorsairDevices[Engine.Properties.SelectedDeviceId].layout[0].key, x => x.id == (int)myKey);


                    if (add == true)
                    {
                        // Example in add mode: key 5 is in the box and missing from the layer, so
                        // it is added; on a later call with a smaller box, key 5 is outside,
                        // present and not in DeviceMouseDownOriginalKeys, so it is removed again.
                        if (SelectedKeys.Contains(myKeyID) && !UpdatedLayerKeys.Contains(myKeyID)) //Add a key
                        {
                            UpdatedLayerKeys.Add(myKeyID);
                        }
                        else if ((!SelectedKeys.Contains(myKeyID) && UpdatedLayerKeys.Contains(myKeyID)) &&
                                 !DeviceMouseDownOriginalKeys.Contains(myKeyID)) //Deselect a key (Never been selected during this mousedown event) 
                        {
                            UpdatedLayerKeys.Remove(myKeyID); 
                        }
                    }
                    else if (add == false)
                    {
                        // Remove mode mirrors this: key 5 in the box is removed, and if the box
                        // later leaves it while key 5 is in DeviceMouseDownOriginalKeys, it is
                        // added back.
                        if (SelectedKeys.Contains(myKeyID) && UpdatedLayerKeys.Contains(myKeyID)) //Remove a key
                        {
                            UpdatedLayerKeys.Remove(myKeyID);
                        }
                        else if ((!SelectedKeys.Contains(myKeyID) && !UpdatedLayerKeys.Contains(myKeyID)) &&
                                 DeviceMouseDownOriginalKeys.Contains(myKeyID)) // Add a key back (Had been selected at the start of the mouse down event)
                        {
                            UpdatedLayerKeys.Add(myKeyID);
                        }
                    }
                }
            }

            // Replaces the layer's SelectedKeys array as a whole rather than editing it in place.
            renderDevice.Profile.Layer[LayersListBox.SelectedIndex].Effect.SelectedKeys = UpdatedLayerKeys.ToArray();
        }
        #endregion

        #region Selection and mouse handling for the Canvas
        /// <summary>
        /// The three view buttons differ only in the view index they pass to LoadDeviceImage: 0, 1
        /// and 2.
        /// </summary>
        private void DeviceViewButton1_Click(object sender, RoutedEventArgs e)
        {
            LoadDeviceImage(0);
        }
        private void DeviceViewButton2_Click(object sender, RoutedEventArgs e)
        {
            LoadDeviceImage(1);
        }
        private void DeviceViewButton3_Click(object sender, RoutedEventArgs e)
        {
            LoadDeviceImage(2);
        }
        #endregion

        #region Profile Handling
        /// <summary>
        /// Creates a new Profiles collection on every call, so the bindings at the end must be set
        /// again for the profile list box and both settings combo boxes to show it. A missing
        /// folder only logs an error and leaves the list empty.
        /// </summary>
        public void LoadProfileList()
        {
            Logger.WriteLine(LoggingLevel.Info, "Listing profiles");
            // The other methods build the same folder path with "Profiles\\", then the profile
            // name and ".xml".
            string profileFolder = AppDomain.CurrentDomain.BaseDirectory + "Profiles";
            Profiles = new ObservableCollection<ListProfile>();
            if (Directory.Exists(profileFolder))
            {
                string[] profiles = Directory.GetFiles(profileFolder, "*.xml", SearchOption.TopDirectoryOnly);
                foreach (string p in profiles)
                {
                    Logger.WriteLine(LoggingLevel.Debug, "  " + Path.GetFileName(p));
                    // Replace strips the extension for the display name, so "Gaming.xml" is listed
                    // as "Gaming" along with its full path.
                    Profiles.Add(new ListProfile(Path.GetFileName(p).Replace(".xml", ""), p));
                }
            }
            else
                Logger.WriteLine(LoggingLevel.Error, "Profiles folder not found");
            //Set the binding to the listbox on the left
            Binding profileBinding = new Binding()
            {
                Path = new System.Windows.PropertyPath("", null),
                Source = Profiles
            };
            // The same binding object serves the profile list box and the two settings combo
            // boxes.
            ProfilesListBox.SetBinding(ItemsControl.ItemsSourceProperty, profileBinding);

            //Set the comboxboxs in the settings
            SSwitchProfileWhenIdleComboBox.SetBinding(ItemsControl.ItemsSourceProperty, profileBinding);
            SSwitchProfileWhenLockedComboBox.SetBinding(ItemsControl.ItemsSourceProperty, profileBinding);
        }
        /// <summary>
        /// The sender is the ListBoxItem whose Content is the ListProfile; the profile is loaded by
        /// its display name.
        /// </summary>
        private void ProfilesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListProfile selectedProfile = (ListProfile)((ListBoxItem)sender).Content;
            LoadProfile(selectedProfile.Name);
        }

        /// <summary>
        /// Returns the engine's load result, but the unlock, the layer refresh and the panel
        /// clearing run whether or not the load succeeded.
        /// </summary>
        private bool LoadProfile(string name)
        {
            bool loaded = Engine.Properties.CurrentProfile.LoadProfile(AppDomain.CurrentDomain.BaseDirectory + "Profiles\\" + name + ".xml");
            ProfileLock.SetLock(false);
            ShowProfileLayers();
            //Clear the layer properties since we are switching profiles
            LayerPropertiesGrid.Children.Clear();
            LayerEffectGrid.Children.Clear();
            ColorSettingsGrid.Children.Clear();
            return loaded;
        }

        /// <summary>
        /// The flow is: ask for a name, check it, confirm any overwrite, update the list, save an
        /// empty profile, and then load it.
        /// </summary>
        private void NewProfileButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileLock.IsLocked) return; //Profile is locked

            TextInputDialog dialog = new TextInputDialog() { Owner = this, Title = "New Profile" };
            string NewProfileName = dialog.ShowDialog("Please enter a name for this profile.");
            // An empty name from the dialog ends the flow with nothing created.
            if (NewProfileName == "")
                return;
            
            // IndexOfAny returns the position of the first invalid character; for "my/profile" it
            // is 2, so the message reports "/".
            int InvalidCharPos = NewProfileName.IndexOfAny(Path.GetInvalidFileNameChars());
            if (InvalidCharPos >= 0) //-1 for no invalid character found
            {
                MessageBox.Show("Please only use valid characters for the profile name. " +
                                           "The invalid character detected was: " + NewProfileName.Substring(InvalidCharPos, 1),
                                           "Invalid Profile Name", MessageBoxButton.OK);
                return;
            }
            
            string filename = AppDomain.CurrentDomain.BaseDirectory + "Profiles\\" + NewProfileName + ".xml";
            if (File.Exists(filename))
            {
                MessageBoxResult overwrite = MessageBox.Show("There is already a profile called " + NewProfileName + ". Would you like to overwrite it?",
                                                             "Duplicate Profile Name", MessageBoxButton.YesNo);
                if (overwrite == MessageBoxResult.No) return;
                
                //Remove a previous profile with the same name from the list
                ListProfile prevProfile = Profiles.FirstOrDefault(x => x.Name == NewProfileName);
                // Removing the old entry first keeps the name from appearing twice once the new
                // entry is added below.
                if (prevProfile != null)
                    Profiles.Remove(prevProfile);
            }
            //Add the profile to the listbox
            Profiles.Add(new ListProfile(NewProfileName, filename));
            // A new empty Profile is saved first, so the file exists when LoadProfile reads it
            // back.
            Engine.Properties.CurrentProfile = new Engine.Profile();
            Engine.Properties.CurrentProfile.SaveProfile(NewProfileName);
            LoadProfile(NewProfileName); //Reload the new profile, with its layer list and cleared panels
            // Add appends, so Last is the entry created just above.
            ProfilesListBox.SelectedItem = Profiles.Last();
        }
        
        /// <summary>
        /// Drops the unsaved edits by loading the profile again from its file.
        /// </summary>
        private void CancelProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty ProfileName means no profile is loaded, so there is nothing to reload.
            if (Engine.Properties.CurrentProfile.ProfileName == "") return;
            LoadProfile(Engine.Properties.CurrentProfile.ProfileName);
        }

        /// <summary>
        /// The file name comes from the entry selected in ProfilesListBox, not from
        /// CurrentProfile.ProfileName.
        /// </summary>
        private void SaveProfileButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfilesListBox.SelectedIndex == -1) return;
            // The type check stops the cast below from running on any item that is not a
            // ListProfile.
            if (ProfilesListBox.SelectedItem.GetType() != typeof(ListProfile)) return;
            ListProfile selectedProfile = (ListProfile)ProfilesListBox.SelectedItem;
            bool success = Engine.Properties.CurrentProfile.SaveProfile(selectedProfile.Name);
            if (success)
            {
                SavedLabel.Content = "Saved Successfully";
                SavedLabel.Foreground = (SolidColorBrush)FindResource("Label.Text.Notice.Brush");
            }
            else
            {
                SavedLabel.Content = "Failed to Save Profile";
                SavedLabel.Foreground = (SolidColorBrush)FindResource("Label.Text.Error.Brush");
            }
            // The label turns fully visible, then fades to 0 over 5 s; with AccelerationRatio 0.6
            // the fade speeds up for the first 3 s, then runs at a steady rate.
            SavedLabel.Opacity = 1;
            Storyboard story = new Storyboard();
            DoubleAnimation profileDarkenAnimation = new DoubleAnimation
            {
                To = 0.0,
                Duration = TimeSpan.FromSeconds(5),
                AccelerationRatio = 0.6
            };
            Storyboard.SetTarget(profileDarkenAnimation, SavedLabel);
            Storyboard.SetTargetProperty(profileDarkenAnimation, new System.Windows.PropertyPath(Control.OpacityProperty));
            story.Children.Add(profileDarkenAnimation);
            // A new storyboard is started on each save; by default it replaces any earlier opacity
            // animation on the label.
            story.Begin();
            ProfileLock.SetLock(false);
        }

        /// <summary>
        /// Deletes the selected profile's file after the user confirms, then resets the current
        /// profile, the layer list and the panels.
        /// </summary>
        private void DeleteProfileButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfilesListBox.SelectedIndex == -1) return;
            if (ProfilesListBox.SelectedItem.GetType() != typeof(ListProfile)) return;
            ListProfile selectedProfile = (ListProfile)ProfilesListBox.SelectedItem;
            MessageBoxResult result = MessageBox.Show("Are you sure you wish to delete the profile " + selectedProfile.Name + "?", "Confirmation", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                // A failed delete is only logged; the in-memory clearing below still runs.
                try
                {
                    Logger.WriteLine(LoggingLevel.Info, "Deleting profile: " + AppDomain.CurrentDomain.BaseDirectory + "Profiles\\" + selectedProfile.Name + ".xml");
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "Profiles\\" + selectedProfile.Name + ".xml");
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(LoggingLevel.Error, "Error deleting the profile: " + ex.Message);
                }
                Engine.Properties.CurrentProfile.ClearProfile();
                ShowProfileLayers();
                // ShowProfileLayers keeps the old binding while there is no profile data.
                BindingOperations.ClearBinding(LayersListBox, ItemsControl.ItemsSourceProperty);
                LayerPropertiesGrid.Children.Clear();
                LayerEffectGrid.Children.Clear();
                ColorSettingsGrid.Children.Clear();

                // The toggle handler flips the setting, so calling it only while preview is on
                // turns preview off; it never reads its null arguments.
                if (Engine.Properties.Settings.EnableLivePreview)
                    ToggleLivePreview_Click(null, null);

                ProfileLock.SetLock(false);
                // Scanning the folder again drops the deleted file from the list.
                LoadProfileList();
            }
        }

        /// <summary>
        /// Also caches SelectedRenderDevice, which LayersListBox_Drop edits; when ProfileData is
        /// null, it returns early and the current binding stays.
        /// </summary>
        private void ShowProfileLayers()
        {
            //Update the profile layers list
            if (Engine.Properties.CurrentProfile.ProfileData == null) return;
            SelectedRenderDevice = Engine.Properties.Renderer.Devices.FirstOrDefault(x => x.Device.Name == Engine.Properties.SelectedDeviceName);

            // If no render device matches the selected device name, the list is bound to null and
            // shows no layers.
            Binding profileLayerBinding = (SelectedRenderDevice != null) 
                                          ? 
                                          new Binding() { Path = new System.Windows.PropertyPath("", null), Source = SelectedRenderDevice.Profile.Layer }
                                          : new Binding() { Path = new System.Windows.PropertyPath("", null), Source = null };

            LayersListBox.SetBinding(ItemsControl.ItemsSourceProperty, profileLayerBinding);
        }
        #endregion

        #region Layers
        /// <summary>
        /// The sender is the selected ListBoxItem, and its Content is the layer; all three panels
        /// are cleared, then rebuilt from that layer.
        /// </summary>
        private void LayersListBox_Selected(object sender, RoutedEventArgs e)
        {
            Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer layer = (Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer)((ListBoxItem)sender).Content;
            //Clear the properties
            LayerPropertiesGrid.Children.Clear();
            LayerEffectGrid.Children.Clear();
            ColorSettingsGrid.Children.Clear();

            //Load the layer properties
            foreach (Control myControl in LayerPropertiesGridBuilder(ref layer))
                LayerPropertiesGrid.Children.Add(myControl);

            //Load the effect properties
            foreach (Control myControl in LayerEffectGridBuilder(ref layer))
                LayerEffectGrid.Children.Add(myControl);

            //Load the layer Colour properties
            foreach (Control myControl in ColorGridBuilder(ref layer))
                ColorSettingsGrid.Children.Add(myControl);
        }

        private void ColorEffectListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Only the color panel is rebuilt, for whichever layer LayersListBox has selected.
            Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer layer = (Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer)LayersListBox.SelectedItem;
            ColorSettingsGrid.Children.Clear();

            foreach (Control myControl in ColorGridBuilder(ref layer))
                ColorSettingsGrid.Children.Add(myControl);
        }

        /// <summary>
        /// Setting the index to -1 and back deselects and then reselects the same layer, so its
        /// panels can be rebuilt for the effect type just chosen.
        /// </summary>
        private void LayerEffectComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            //Reload the layer
            int prevIndex = LayersListBox.SelectedIndex;
            LayersListBox.SelectedIndex = -1; //To trigger a clear of the property
            LayersListBox.SelectedIndex = prevIndex;
        }

        /// <summary>
        /// When the selected device has no render device yet, this adds it to the profile and looks
        /// it up again to check that one was created. It then adds the layer and binds the list to
        /// the new device's layers.
        /// </summary>
        private void NewLayerButton_Click(object sender, RoutedEventArgs e)
        {
            if (Engine.Properties.CurrentProfile.ProfileData == null) return;
            RenderDevice renderDevice = Engine.Properties.Renderer.Devices.FirstOrDefault(x => x.Device.Name == Engine.Properties.SelectedDeviceName);
            if (renderDevice == null)
            {
                //Add the device to the ProfileData
                Logger.WriteLine(LoggingLevel.Debug, string.Format("Attempting to add new layer to the device {0}", Engine.Properties.SelectedDeviceId));

                CorsairDevice newDevice = Engine.Properties.Devices.CorsairDevices.FirstOrDefault(x => x.Name == Engine.Properties.SelectedDeviceName);
                if (newDevice == null)
                {
                    Logger.WriteLine(LoggingLevel.Error, "Couldn't find the connected device matching the selected device's name");
                    return;
                }
                Engine.Properties.CurrentProfile.AddDevice(newDevice);
                renderDevice = Engine.Properties.Renderer.Devices.FirstOrDefault(x => x.Device.Name == newDevice.Name);

                if (renderDevice == null)
                {
                    Logger.WriteLine(LoggingLevel.Error, "Couldn't add the device to ProfileData");
                    return;
                }
                Engine.Properties.CurrentProfile.AddLayer(renderDevice);
                // A new binding is needed because LayersListBox was bound to another device's list
                // or to none.
                ShowProfileLayers();
            }
            else
            {
                // The list is already bound to this device's Layer list, so only the layer is
                // added.
                Engine.Properties.CurrentProfile.AddLayer(renderDevice);
            }
        }

        /// <summary>
        /// Deletes the layer at the selected list index and clears the panels that showed it; the
        /// lock is released even when nothing was deleted.
        /// </summary>
        private void DeleteLayerButton_Click(object sender, RoutedEventArgs e)
        {
            if (Engine.Properties.CurrentProfile.ProfileData == null) return;
            RenderDevice renderDevice = Engine.Properties.Renderer.Devices.FirstOrDefault(x => x.Device.Name == Engine.Properties.SelectedDeviceName);
            if (renderDevice != null)
            {
                if (LayersListBox.SelectedIndex != -1)
                {
                    Engine.Properties.CurrentProfile.DeleteLayer(renderDevice, LayersListBox.SelectedIndex);
                    //Clear the deleted layer's properties
                    LayerPropertiesGrid.Children.Clear();
                    LayerEffectGrid.Children.Clear();
                    ColorSettingsGrid.Children.Clear();
                }
            }
            ProfileLock.SetLock(false);
        }

        /// <summary>
        /// Records the current selection, then runs the drag; DoDragDrop returns only when the drop
        /// ends. The selection is then set from LayersDragDropNewIndex, which LayersListBox_Drop
        /// sets to the target index, or which keeps the old index when no drop happened.
        /// </summary>
        private void LayersListBox_PreviewMouseMoveEvent(object sender, MouseEventArgs e)
        {
            if (sender is ListBoxItem && e.LeftButton == MouseButtonState.Pressed)
            {
                LayersDragDropNewIndex = LayersListBox.SelectedIndex;
                ListBoxItem draggedItem = sender as ListBoxItem;
                DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, DragDropEffects.Move);
                LayersListBox.SelectedIndex = LayersDragDropNewIndex;
            }
        }
        private void LayersListBox_Drop(object sender, DragEventArgs e)
        {
            // The dragged layer arrives as the drag data, and the target is the layer under the
            // item it was dropped on; both are found by their index in the list.
            var droppedData = e.Data.GetData(typeof(Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer)) as Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer;
            var target = ((ListBoxItem)(sender)).DataContext as Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer;

            int removedIdx = LayersListBox.Items.IndexOf(droppedData);
            int targetIdx = LayersListBox.Items.IndexOf(target);

            // Moving down: for [A,B,C,D], dragging A (0) onto C (2) inserts at 3, giving
            // [A,B,C,A,D]; removing index 0 gives [B,C,A,D].
            if (removedIdx < targetIdx)
            {
                SelectedRenderDevice.Profile.Layer.Insert(targetIdx + 1, droppedData);
                SelectedRenderDevice.Profile.Layer.RemoveAt(removedIdx);
            }
            else if (removedIdx > targetIdx)
            {
                // Moving up: dragging D (3) onto B (1) inserts at 1, giving [A,D,B,C,D]; the
                // original D has shifted to 4, so index 4 is removed, giving [A,D,B,C].
                int smallIndex = removedIdx + 1;
                if (SelectedRenderDevice.Profile.Layer.Count + 1 > smallIndex)
                {
                    SelectedRenderDevice.Profile.Layer.Insert(targetIdx, droppedData);
                    SelectedRenderDevice.Profile.Layer.RemoveAt(smallIndex);
                }
            }
            // In both cases the moved layer ends at targetIdx (A at 2 and D at 1 above), so the
            // selection follows it.
            LayersDragDropNewIndex = targetIdx;
        }
        #endregion        

        #region Live Render Preview
        /// <summary>
        /// Flips the live preview setting; turning it off runs each key's mouse-leave handling.
        /// </summary>
        private void ToggleLivePreview_Click(object sender, RoutedEventArgs e)
        {
            Engine.Properties.Settings.EnableLivePreview = !Engine.Properties.Settings.EnableLivePreview;
            if (!Engine.Properties.Settings.EnableLivePreview)
            {
                // Only Path children are passed to DeviceKey_MouseLeave, with a null event
                // argument.
                foreach (object item in DeviceImageGrid.Children)
                {
                    if (item.GetType() == typeof(System.Windows.Shapes.Path))
                    {
                        DeviceKey_MouseLeave((System.Windows.Shapes.Path)item, null);
                    }
                }
            }
        }
        #endregion

        #region Debug
        /// <summary>
        /// Row 3 of MainGrid is the debug section: height 0 hides it, and 100 shows it.
        /// </summary>
        private void ToggleDebugInfo_Click(object sender, RoutedEventArgs e)
        {
            if (Engine.Properties.DebugInfoVisible) //Shrink
                MainGrid.RowDefinitions[3].Height = new GridLength(0); //To shrink the debug section 
            else //Expand
                MainGrid.RowDefinitions[3].Height = new GridLength(100); //To extend the debug section

            // The flag is flipped after the resize, so it records the new state.
            Engine.Properties.DebugInfoVisible = !Engine.Properties.DebugInfoVisible;
        }
        #endregion
    }
}
