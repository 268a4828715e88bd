using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Xamarin.Forms;
using System.Globalization;
using System.Linq;
using Shared.ViewModels;
using System.Threading.Tasks;
using VELROREN;
using VELROREN.Data;
using VELROREN.ViewModels;

namespace Shared
{
	public partial class MeterMasterEditPage : ContentPage
	{
		string sUniqueID;
		int iVersionIndex = 0;
		String SImagePath="";
		Boolean bIsSaved = false;
		int iNewID;
		bool bNewCategorySelected = false;
		bool bNewGroupSelected = false; //wird gesetzt, wenn in der Combobox "Neue Zählergruppe erfassen.." ausgewählt wird.
		Boolean bDontSynchronize = false;		
		Boolean bImageSelected = false;
		Boolean bLoadImageLocked=false;
		
		MeterViewModel defaultViewModel;
		public MeterViewModel DefaultViewModel
		{
			get
			{
				if (defaultViewModel == null)
				{
					defaultViewModel = new MeterViewModel ();
				}
				return defaultViewModel;
			}
		}
		
		public MeterMasterEditPage (string sUniqueID)
		{
			try
			{
				this.sUniqueID = sUniqueID;
								InitializeComponent ();
				lblTitle.Text=mdlFunctions.Literal("Meter name", "lblMeterName.Text");
				lblMeterType.Text=mdlFunctions.Literal("Meter type", "lblMeterType.Text");
				lblStartQuantity.Text=mdlFunctions.Literal("Start quantity", "lblStartQuantity.Text");
				lblMeterNr.Text=mdlFunctions.Literal("Meter no.", "lblMeterNr.Text");
				lblInstallTime.Text=mdlFunctions.Literal("Install time", "lblInstallTime.Text");
				lblCountDirection.Text=mdlFunctions.Literal("Count direction", "lblCountDirection.Text");
				lblMeterGroup.Text=mdlFunctions.Literal("Meter group", "lblMeterGroup.Text");
				lblDescription.Text=mdlFunctions.Literal("Description", "lblDescription.Text");
				ToolbarItems[0].Text=mdlFunctions.Literal("Set picture", "SYS_abbLoadImage.Label");
				ToolbarItems[1].Text=mdlFunctions.Literal("Save", "SYS_abbSave.Label");
				ToolbarItems[2].Text=mdlFunctions.Literal("Cancel", "SYS_abbCancel.Label");

				if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator==",")
				{
		txtStartQuantity.TextChanged+= TxtStartQuantity_TextChanged;
				}
			}
			catch
			{
				;
			}
		}
		
		protected override async void OnAppearing()
		{
			bLoadImageLocked=false;
			base.OnAppearing();
			
			// Returning from the image picker fires OnAppearing again; skipping the reload keeps
			// the user's unsaved edits and the new picture.
			if (this.bImageSelected) // Nach Auswahl des Bilds wird der Edit Page neu geöffnet.
			{
				
				this.bImageSelected = false;
				return;
			}

			try
			{
				//Bindung der Comboboxen
				int iMeter_ID = 0;
				
				// Setting the pickers' bindings and selections below raises SelectionChanged;
				// cboGroup_SelectionChanged ignores it while this flag is set, otherwise landing
				// on index 1 would open the new-group page. The finally block clears it.
				this.bDontSynchronize = true;//Umos
				
				if(!App.ViewModel.IsDataLoaded)
				{
					await App.ViewModel.LoadData();
				}
				//2016-03-15 begin
				//das folgende war in der app.xaml.cs (2), das ist nicht korrekt; hier ist der richtige Ort
				if (bNewGroupSelected)
				{
					// Clearing the context before rebinding forces the group picker to rebuild its
					// items, so a group added on the other page appears.
					cboGroup.BindingContext = null; //Das scheint zu helfen, damit sich ImageSource im ItemTemplate bei der Combobox aktualisiert.
				}
				//2016-03-15 ende
				cboGroup.BindingContext=App.ViewModel;
				cboCategory.BindingContext=App.ViewModel;
				cboCountDirection.BindingContext=App.ViewModel;
				
				// Fewer than three entries means the list holds no real meter type, only the
				// leading entries, so the free text field replaces the picker in its row.
				if(App.ViewModel.Categories.Count < 3) //Wenn keine Kategorien vorhanden sind, wird "Neue Zählertyp erfassen" als Eintrag eingefügt..
				{
					cboCategory.IsVisible = false; //Umos
					txtCategory.IsVisible = true;//Umos
					txtCategory.SetValue (Grid.RowProperty, 2); //Umos
				}
			
				if(int.TryParse(this.sUniqueID, out iMeter_ID))
				{
					if(! DefaultViewModel.IsDataLoaded)
					{
						await DefaultViewModel.LoadData(iMeter_ID);
					}
					
					this.BindingContext=DefaultViewModel.Item;

					this.Title=mdlFunctions.Literal("(&01) ändern", "SYS_LitUpdateSomething", null, DefaultViewModel.Item.Title);
	
					if (String.IsNullOrEmpty(this.SImagePath))
					{
						this.SImagePath=DefaultViewModel.Item.ImagePath;
					}	
					if (!bNewGroupSelected)
					//Wenn die Zählergruppe neu erfasst wird, darf die Combobox nicht geändert werden.
					//Sonst verliert OnAppearing die Information darüber, welche Zählergruppe soeben erfasst wurde (bNewGroupSelected),
					//wenn OnDisappearing die Combobox neu bindet...
					{
						
						try
						{
							iVersionIndex = DefaultViewModel.Versions.Count - 1;//Umos
							
							//Der "Einbauzeitpunkt" wird gefüllt (diese Zeile existiert schon länger)...
							txtStartQuantity.Text = DefaultViewModel.Versions.Last().StartQuantity.ToString();
							txtMeterNr.Text = DefaultViewModel.Versions.Last().MeterNr.ToString();
							dprInstallTime.Date = DefaultViewModel.Versions.Last().InstallTime.Date;
							tprInstallTime.Time = DefaultViewModel.Versions.Last().InstallTime.TimeOfDay;
						}
						catch
							//Wird benötigt, wenn DataFile während der Projektprogammierung geändert wird!!!!!!!!!!!!!
						{
							;
						}

						try
						{
							//Die Gruppe wird selektiert...
							if(DefaultViewModel.Item.Content=="0")
							{
								if(cboGroup.Items.Count > 0)
								{
									cboGroup.SelectedIndex=0;
								}
							}
							else
							{
								foreach(ItemViewModel o in cboGroup.ItemsSource)
								{
									if(o.UniqueId == DefaultViewModel.Item.Content)
									{
										cboGroup.SelectedItem=o;
										break;
									}
								}
							}
						}
						catch
							//Wird benötigt, wenn DataFile während der Projektprogammierung geändert wird!!!!!!!!!!!!!
						{
							if(cboGroup.Items.Count > 0) //cboGroup.Count kann manchmal noch den alten Wert haben!
							{
								cboGroup.SelectedIndex=0;
							}
						}
					
						try
						{
							//...die Kategorie wird zugewiesen
							foreach(ItemViewModel o in cboCategory.ItemsSource)
							{
								if(o.Title==DefaultViewModel.Item.Subtitle)
								{
									cboCategory.SelectedItem=o;
									break;
								}
							}
						}
						catch
							//Wird benötigt, wenn DataFile während der Projektprogammierung geändert wird!!!!!!!!!!!!!
						{
							if(cboCategory.Items.Count > 0)
							{
								cboCategory.SelectedIndex=0;
							}
						}

						if(DefaultViewModel.Readings!=null)
						{
							if(DefaultViewModel.Readings.Count>0)
							{
								// Once readings exist, the direction list is narrowed so the
								// direction cannot be switched to one the stored consumptions
								// contradict.
								switch(DefaultViewModel.Item.CountDesc)
								{
									case (int)MainViewModel.eCountDirections.Ascending: //Aufwärts
										cboCountDirection.ItemsSource=App.ViewModel.Directions.Where(direction=>direction.UniqueId != 1.ToString()); //1 = Abwärts
										break;
									case (int)MainViewModel.eCountDirections.Descending://Abwärts
										cboCountDirection.ItemsSource=App.ViewModel.Directions.Where(direction=>direction.UniqueId != 0.ToString()); //0 = Aufwärts
										break;			
									// For "both", the allowed choices follow the signs actually
									// recorded: both signs keep only "both", one sign excludes the
									// opposite direction, and only zero consumptions leave the
									// list unchanged.
									case (int)MainViewModel.eCountDirections.Bidirectional: //Beides
									
										//Es muss gecheckt werden, ob die Werte (-20, +20 etc) auftreten!										
										bool bHasPositve=false;
										bool bHasNegative=false;
										
										foreach(var item in DefaultViewModel.Readings)
										{
											if(item.Consumption > 0)
											{
												bHasPositve=true;
											}
											if(item.Consumption < 0)
											{
												bHasNegative=true;
											}
											if(bHasPositve && bHasNegative)
											{
												break;
											}
										}
										
										if(bHasPositve && bHasNegative)
										{
											cboCountDirection.ItemsSource=App.ViewModel.Directions.Where(direction=>direction.UniqueId == 2.ToString()); //2 Beides
										}
										else if(bHasPositve)
										{
											cboCountDirection.ItemsSource=App.ViewModel.Directions.Where(direction=>direction.UniqueId != 1.ToString()); //Nur aufwärts
										}
										else if(bHasNegative)
										{
											cboCountDirection.ItemsSource=App.ViewModel.Directions.Where(direction=>direction.UniqueId != 0.ToString()); //Nur abwärts
										}
										break;
								}
							}
						}
						
						//Den Eintrag selektieren...
						foreach(ItemViewModel o in cboCountDirection.ItemsSource)
						{
							if(o.UniqueId == DefaultViewModel.Item.CountDesc.ToString())
							{
								cboCountDirection.SelectedItem=o;
								break;
							}
						}
					} //wenn bNewGroupSelected nicht gesetzt ist
				}
				else //Neuerfassung eines Zählers
				{
					if(!bNewGroupSelected) //Wenn die Zählergruppe neu erfasst wird, darf die Combobox nicht geändert werden.
					//Sonst verliert OnAppearing die Information darüber, welche Zählergruppe soeben erfasst wurde (bNewGroupSelected),
					//wenn OnDisappearing die Combobox neu bindet...
					{
						DateTime t = DateTime.Now;
						// Today is used for the date and only the time of day is taken from Now,
						// so date plus time gives the current moment.
						dprInstallTime.Date=DateTime.Today; //Das Datum vom die iPhone Einstellungen (anstelle von Today) führt zu Problemen bei der Speicherung der Einbauzeit, wenn Date.Now nach DateTime.Today ist!!!!!!!!
						// Seconds are dropped: 14:37:52 becomes 14:37:00. The time picker shows
						// minutes only, and HasChanges compares this exact TimeOfDay.
						tprInstallTime.Time=t.TimeOfDay.Subtract(new TimeSpan(0, 0, t.Second));//Wenn das Alter nur aus den Stunden berechnet wird, ist der Zähler z.T. nicht auswählbar, da das Alter um einige Sekunden grösser ist...
						
						if(cboGroup.Items.Count>0)
						{
							cboGroup.SelectedIndex=0;
						}

						cboCountDirection.SelectedIndex=0;
						
						DefaultViewModel.Item=null;
						
						this.Title=mdlFunctions.Literal("Zähler erfassen","LitAddMeter");

					}
					txtTitle.Focus();
				}

				if (String.IsNullOrEmpty(this.SImagePath))
				{

					this.SImagePath=MainDataSource.DefaultImagePath;
				}
				
				imgImagePath.Source=this.SImagePath;
				
				//Falls ein neuer Zählertyp erfasst wurde, wird das Feld "Zählertyp" focusiert damit auf der virtuellen Tastatur der Zähltyp 
				//eingegeben werden kann.
					
				if (bNewCategorySelected)//Falls ein neuer Zählertyp erfasst wurde...
				{
					bNewCategorySelected=false;
					txtCategory.Focus();
				}
				
				//Bei Neuerfassung einer Zählergruppe wird die neu eingegebene Zählergruppe referenziert...
				if (bNewGroupSelected)
				{
					try
					{
						bool bGroupIsAdded=false;
						// The group page stores this flag; only when it reports an added group is
						// the highest group id selected, as the new group holds the largest id.
						bool.TryParse(AppGlobal.getLocalSetting("MeterGroup_IsAdded",false).ToString(), out bGroupIsAdded);
						
						if(bGroupIsAdded)
						{
							int iMaxGroup_ID = 0;
							
							iMaxGroup_ID = await App.ViewModel.GetMaxGroup_ID();
						
							foreach(ItemViewModel o in cboGroup.ItemsSource)
							{
								if(o.UniqueId == iMaxGroup_ID.ToString())//Nach dem Einfügen einer neuen Gruppe ist die laufende Nr eins grösser
								{
									cboGroup.SelectedItem=o;
									break;
								}
							}

							
						}
						else //2016-03-13: Schutz vor Absturz???
						{
							// Without an added group, the meter's stored group is reselected, or
							// the first entry if it has none.
							cboGroup.SelectedIndex = 0;
							
							if(DefaultViewModel.Item!=null)
							{
								if(DefaultViewModel.Item.Content!="0")
								{
									foreach(ItemViewModel o in cboGroup.ItemsSource)
									{
										if(o.UniqueId == DefaultViewModel.Item.Content)
										{
											cboGroup.SelectedItem=o;
											break;
										}
									}
								}
								else
								{
									;
								}
							}
							else
							{
								;
							}
						}
					}
					catch
						//Wird benötigt, wenn der DataFile geändert wird!!!!!!!!!!!!!
					{;}
					finally
					{
						// Cleared in finally so a failed lookup does not keep blocking the normal
						// picker refresh on later appearances.
						bNewGroupSelected=false;
					}
				}		
			}
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
			finally
			{
				this.bDontSynchronize = false;//Umos
			}
		}	
		
		protected override bool OnBackButtonPressed()
		{
			try
			{
				// bIsSaved is also set when leaving on purpose (cancel, "no"), so the question is
				// not asked twice.
				if(!this.bIsSaved) //Bei der Selektion der Bilder wird der Page mit bIsSaved=true verlassen
				{
					if(HasChanges())
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
						try
						{
						 int iRet=await mdlFunctions.MsgBox("Wollen Sie Ihre Änderungen speichern?", "", new List<String>(){"YES", "NO"}, "SYS_MsgAskForSave");
								
						if(iRet==0)
						{
							if (await SaveData())
							{
								await Navigation.PopAsync();
							}
						}
						else if(iRet==1)
						{
							this.bIsSaved = true;
							await Navigation.PopAsync();
						}
						}
						catch
						{
						}
						});
					
						// Returning true stops the default back navigation; the dialog closes the
						// page itself after saving or declining.
						return true;
					}
				}
			}
			catch
			{
;							
			}
			
			return base.OnBackButtonPressed();
		}
		

		protected override void OnSizeAllocated (double width, double height)
		{
			base.OnSizeAllocated (width, height);
			
			SetUI();
		}

		void TxtStartQuantity_TextChanged (object sender, TextChangedEventArgs e)
		{
			try
			{
				String str = e.NewTextValue.ToString();
				
				// A lone "." is left as is. Replacing text re-raises TextChanged, which then finds
				// no dot and stops.
				if(str.Contains(".") && str != ".")
				{
					var val = str.Replace (".", ",");
					
					txtStartQuantity.Text=val;
				}
			}
			catch
			{
				;
			}
		}
		
		
		async void cboCategory_SelectionChanged (object sender, EventArgs e)
		{
			try
			{
				// Index 1 is the "new meter type" entry; with fewer than three entries the text
				// field is already shown permanently.
				if(App.ViewModel.Categories.Count>=3) //Nur wenn vorher Einträge waren wird beim ersten das kTextField Kategorie freigeschaltet
				{
					if(cboCategory.SelectedIndex == 1) //Wenn Neuer Zählertyp ausgewählt...
					{
						//Kategorietextfeld freischalten und Kategorie erfassen...
						txtCategory.IsVisible = true;
										
						// The short delay lets the newly visible field join the layout before
						// focusing; if focus still fails, OnAppearing focuses it later via
						// bNewCategorySelected.
						await Task.Delay(10);
					
						if (!txtCategory.Focus())
						{
							bNewCategorySelected=true;
							
							return;
						}
					}
					else //Einen vorhandenen Zählertyp ausgewählt
					{
						txtCategory.IsVisible = false;
					}
				}
			}			
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
		}
		
		async void cboGroup_SelectionChanged (object sender, EventArgs e)
		{
			try
			{
				bool bDoNew=false;
				
				if(!bDontSynchronize)  //2016-07-10. *wichtig*: ohne diesen check wird eine neue kkategorie erfasst, auch wenn durch die sync oder was auch immer dem combo ein anderes item zugewiesen wird.
				//In diesem Fall ist der gefürte index 1 und alles geht schief.
				if(cboGroup.SelectedIndex == 1) //Wenn "Neue Zählergruppe ausgewählt...
				{
					bNewGroupSelected=true;
					bDoNew=true;
				}
				if(bDoNew)
				{
					// Reset before opening so OnAppearing can tell a saved group from a cancelled
					// page.
					AppGlobal.setLocalSetting("MeterGroup_IsAdded",false);
					await Navigation.PushAsync (new MeterGroupEditPage(""));
				}
			}			
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
		}
		

		void OnTapGestureRecognizerTapped (object sender, EventArgs args)
		{
			try
			{
				abbLoadImage_Click(sender, new EventArgs());
			}
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
		}
		
		async void abbSave_Click (object sender, EventArgs e)
		{
			try
			{
				if (await SaveData())
				{
					await Navigation.PopAsync();
				}
			}			
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
		}
		
		async void abbCancel_Click (object sender, EventArgs e)
		{
			try
			{
				this.bIsSaved = true;
				await Navigation.PopAsync();
			}
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
		
		}
		
		async void abbLoadImage_Click (object sender, EventArgs e)
		{
			try
			{
				// The lock blocks a second picker from a quick double tap; OnAppearing releases
				// it.
				if (bLoadImageLocked)
				{
					return;
				}
				bLoadImageLocked=true;
				
				var page = new ImageSelectPage(SImagePath + ";2048");
				
				await Navigation.PushModalAsync(page);//M#WMV: Ewig lange ladezeit

				await page.PageClosedTask;
				
				bImageSelected = true; //Damit der Page/Eintrag nicht neu geladen wird, wenn die ImageSelectPage geschlossen wird.
				
				String sImagePath = page.SelectedImagePath;
				
				switch (sImagePath)
				{
					// An empty result means the picker was closed without a choice; the current
					// picture stays.
					case "":
						return;

					// "<Delete>" resets to the default picture; SaveData then removes the old
					// file.
					case "<Delete>":
						SImagePath=MainDataSource.DefaultImagePath;
						break;
				
					default:
						SImagePath = sImagePath;
						break;
				}
				
				if (String.IsNullOrEmpty(this.SImagePath))
				{
					imgImagePath.Source=MainDataSource.DefaultImagePath;
					return;
				}
				
				imgImagePath.Source=SImagePath;
			}
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
		}
		
		private async Task<Boolean> SaveData() //selbstdefiniert, Daten werden hier gespeichert
		{
			try
			{
				if (! await ValidateData())
				{
					return false;
				}
				
				//Felder auslesen
				string sId = "";
				string sCategory="";
				int iGroup_ID=0;
				int iVersionNr=0;
				int iCountDirection=0;
				// Safe to convert here only because ValidateData has already parsed the same text.
				double dblStartQuantity=Convert.ToDouble(txtStartQuantity.Text);
				DateTime dInstallTime = this.dprInstallTime.Date.Date.Add(this.tprInstallTime.Time);
				string sOldImagePath = "";
				String sMeterNr = txtMeterNr.Text;
				
				if(String.IsNullOrEmpty(sMeterNr))
				{
					sMeterNr="0";
				}
				
				try
				{
					if (DefaultViewModel.Item != null)
					{
						sId = DefaultViewModel.Item.UniqueId;
						sOldImagePath = DefaultViewModel.Item.ImagePath;
					}
				}
				catch
				{
					;
				}
				
				try
				{
					int.TryParse(cboCountDirection.SelectedValue, out iCountDirection);
				}
				catch
				{
					;
				}
				
				// An empty direction picker reports -1; it is saved as 0, upwards.
				if(iCountDirection == -1)
				{
					iCountDirection = 0; //Aufwärts
				}
				
				// Indices 0 and 1 are the leading entries; only higher indices are real meter
				// types. When the picker is hidden, the typed text is the type.
				if (cboCategory.SelectedIndex > 1 ) //Items werden hier nicht gefüllt, sondern in App.ViewModel
				{
					sCategory=((ItemViewModel)cboCategory.SelectedItem).Subtitle; //Bestehende Kategorie
				}
				else if (cboCategory.SelectedIndex == 1 || !cboCategory.IsVisible ) //Neuer Zählertyp
				{
					sCategory=txtCategory.Text;
				}

				// Group index 0 or 1 leaves group id 0, meaning no group.
				if(cboGroup.SelectedIndex > 1)
				{
					int.TryParse(((ItemViewModel)cboGroup.SelectedItem).UniqueId, out iGroup_ID);
				}
				
				if(!string.IsNullOrEmpty(sId))//Bearbeiten
				{
					await App.ViewModel.UpdateMeterMasterAsync(Convert.ToInt32(sId), txtTitle.Text, sCategory, txtDescription.Text, SImagePath, iGroup_ID, iCountDirection);
					
					iVersionNr=DefaultViewModel.Versions[iVersionIndex].VersionNr;
					await App.ViewModel.UpdateMeterVersionAsync(Convert.ToInt32(sId), iVersionNr, sMeterNr, dblStartQuantity, dInstallTime);
				}
				else //Erfassen
				{
					// Neuen Eintrag in der Datenbank erfassen
					iNewID = await App.ViewModel.AddMeterMasterAsync(txtTitle.Text, sCategory, txtDescription.Text, SImagePath, iGroup_ID, dblStartQuantity, dInstallTime, sMeterNr, iCountDirection);	
				}
				
				//Falls das Zählerbild geändert wurde, wird hier das alte gelöscht...
				if (!string.IsNullOrEmpty(sOldImagePath) && 
					sOldImagePath != MainDataSource.DefaultImagePath && 
					sOldImagePath != SImagePath)
				{
					try
					{
						await App.ViewModel.DeleteFileAsync(sOldImagePath);
					}
					catch
					{
						;
					}
				}
				
				//Speichervorgang ist abgeschlossen...
				bIsSaved = true;
				return true;
			}
			catch(Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true, "");
				return false;
			}
		}
		
		private async Task<Boolean> ValidateData() //Eingaben validieren
		{
			double dblStartQuantity=0;
			
			if (string.IsNullOrEmpty(txtTitle.Text))
			{			
				await mdlFunctions.MsgBox("Bitte geben Sie einen Zählernamen ein.", "", null, "MsgWarningMeterNameMissing");
				txtTitle.Focus();
				return false;
			}

			if (((cboCategory.IsVisible && cboCategory.SelectedIndex <= 0) || //Kein Zählertyp ausgewählt
			    (cboCategory.IsVisible && cboCategory.SelectedIndex == 1 && string.IsNullOrEmpty(txtCategory.Text)) || //Zählertyp explizit eingegeben
			    (!cboCategory.IsVisible && string.IsNullOrEmpty(txtCategory.Text))))//Kein Zählertyp erfasst
			{
				await mdlFunctions.MsgBox("Bitte legen Sie den Zählertyp fest.", "", null, "MsgWarningMeterTypeMissing");

				if (txtCategory.IsVisible)
				{
					txtCategory.Focus();
				}
				else
				{
					cboCategory.Focus();
				}

				return false;
			}
			
			if (string.IsNullOrEmpty(txtStartQuantity.Text))
			{
				await mdlFunctions.MsgBox("Bitte geben Sie einen Zählerstand ein.", "", null, "MsgWarningMeterQuantityMissing");
				txtStartQuantity.Focus();
				return false;
			}
			
			// dblStartQuantity keeps the parsed start reading for the direction checks below, so the
			// parse must stay ahead of them.
			if (! double.TryParse(txtStartQuantity.Text, out dblStartQuantity))
			{
				await mdlFunctions.MsgBox("Bitte geben Sie eine gültige Zahl ein.", "", null, "SYS_MsgWarningInvalidNumber");
				txtStartQuantity.Focus();
				return false;
			}
			
			if(DefaultViewModel.Item!=null )  //Test, ob Einbauzeit plausiblel ist
			{
				DateTime dInstallTime = this.dprInstallTime.Date.Date.Add(this.tprInstallTime.Time);
				
				// iVersionIndex is set in OnAppearing to the last entry of Versions, so in edit
				// mode only the newest version is validated and saved.
				int iVersionNr=DefaultViewModel.Versions[iVersionIndex].VersionNr;
				
				//Der vorherige und der nachfolgende Datensatz
				foreach(VersionItemViewModel vi in DefaultViewModel.Versions)
				{
					if(vi.VersionNr==iVersionNr-1)
					{
						// Equal times are rejected too: a version must start strictly after the
						// one before it.
						if(dInstallTime <= vi.InstallTime)
						{
							await mdlFunctions.MsgBox("Der Einbauzeitpunkt muss nach dem Einbauzeitpunkt der vorherigen Zählerversion ((&01)) liegen.", this.lblInstallTime.Text, null, "MsgWarningInstallTimeBeforeLastVersionInstallTime", "", -1, -1, this, vi.InstallTime.ToString());
							this.dprInstallTime.Focus();
							return false;
						}
					}
					else if(vi.VersionNr==iVersionNr+1)
					{
						// The previous version is checked first in the loop; reaching the next
						// version ends the loop, so any later versions are not looked at.
						if(dInstallTime >= vi.InstallTime)
						{
							await mdlFunctions.MsgBox("Der Einbauzeitpunkt muss vor dem Einbauzeitpunkt der nachfolgenden Zählerversion ((&01)) liegen.", this.lblInstallTime.Text, null, "MsgWarningInstallTimeAfterNextVersionInstallTime", "", -1, -1, this, vi.InstallTime.ToString());
							
							this.dprInstallTime.Focus();
							return false;
						}
						else
						{
							break;
						}
					}
					else
					{
						;
					}
				}
				
				//auf einer Version zugehörige Ablesezeiten prüfen
				var readings = from item in DefaultViewModel.Readings
							   where item.ReadingTime > dInstallTime && item.VersionNr == iVersionNr - 1
							   orderby item.ReadingTime descending
							   select item;
				
				
				if(readings.Count()!=0)
				{
					await mdlFunctions.MsgBox("Der Einbauzeitpunkt darf nicht vor der letzten Ablesezeit der vorherigen Zählerversion ((&01)) liegen.", this.lblInstallTime.Text, null, "MsgWarningInstallTimeBeforeLastVersionReadingTime", "", -1, -1, this, readings.First().ReadingTime.ToString());
					this.dprInstallTime.Focus();
					return false;
				}

				
				// Readings of this version must all lie at or after its install time; the earliest
				// offending one is shown.
				readings = from item in DefaultViewModel.Readings
						   where item.ReadingTime < dInstallTime && item.VersionNr == iVersionNr
						   orderby item.ReadingTime
						   select item;

				if(readings.Count()!=0)
				{
					await mdlFunctions.MsgBox("Der Einbauzeitpunkt muss vor der Ablesezeit der ersten Zählerablesung ((&01)) liegen.", this.lblInstallTime.Text, null, "MsgWarningInstallTimeAfterFirstReadingTime", "", -1, -1, this, readings.First().ReadingTime.ToString());
					this.dprInstallTime.Focus();
					return false;
				}
				
				// SelectedValue is the UniqueId string of the direction item: "1" downwards, "2"
				// both, anything else is handled as upwards.
				if(cboCountDirection.SelectedValue == 1.ToString()) //Abwärts
				{
					readings = from item in DefaultViewModel.Readings
							where item.VersionNr == iVersionNr
							orderby item.ReadingTime
							select item;

					if(readings.Count()!=0)
					{
						// Counting down, the start reading is the highest value, so the first
						// reading may not exceed it. Example: start 500, first reading 480 passes;
						// start 450 fails.
						if(dblStartQuantity < readings.First().MeterQuantity)
						{
							await mdlFunctions.MsgBox("Der Anfangsstand darf nicht niedriger sein als der Zählerstand der ersten Ablesung ((&01)).", this.lblStartQuantity.Text, null, "MsgWarningStartQuantityLessThanReadingQuantity", "", -1, -1, this, readings.First().MeterQuantity.ToString());

							this.txtStartQuantity.Focus();
							return false;
						}
					}
				}
				else if(cboCountDirection.SelectedValue == 2.ToString()) //Abwärts im negativen Bereich (z.B Wechselstromzähler)
				{
				}
				else //Aufwärts oder Beides
				{
					readings = from item in DefaultViewModel.Readings
							where item.VersionNr == iVersionNr
							orderby item.ReadingTime
							select item;

					if(readings.Count()!=0)
					{
						// Counting up, the start reading is the lowest value. Example: start 100,
						// first reading 120 passes; start 130 fails.
						if(dblStartQuantity > readings.First().MeterQuantity)
						{
							await mdlFunctions.MsgBox("Der Anfangsstand darf nicht höher sein als der Zählerstand der ersten Ablesung ((&01)).", this.lblStartQuantity.Text, null, "MsgWarningStartQuantityMoreThanReadingQuantity", "", -1, -1, this, readings.First().MeterQuantity.ToString());
							this.txtStartQuantity.Focus();
							return false;
						}
					}
				}
			}
			return true;
		}

		private Boolean HasChanges()
		{
			try
			{
				if(DefaultViewModel.Item!=null)
				{
					if (this.txtTitle.Text != DefaultViewModel.Item.Title)
					{
						return true;
					}
					
					if (this.txtDescription.Text != DefaultViewModel.Item.Description)
					{
						return true;
					}
					
					if (cboCategory.SelectedIndex == 1) //Neue Kategorie
					{
						if (this.txtCategory.Text != DefaultViewModel.Item.Subtitle)
						{
							return true;
						}
					}
					else
					{
						if(cboCategory.SelectedIndex==-1)
						{
							return true;
						}
						if(((ItemViewModel)cboCategory.SelectedItem).Subtitle != DefaultViewModel.Item.Subtitle)
						{
							return true;
						}
					}
					
					if (this.SImagePath != DefaultViewModel.Item.ImagePath)
					{
						return true;
					}
					
					// Index 1 counts as unchanged, since it only opens the group page; index 0 is
					// a change only when the meter had a group.
					if (cboGroup.SelectedIndex > 1)
					{
						if(((ItemViewModel)cboGroup.SelectedItem).UniqueId != DefaultViewModel.Item.Content)
						{
							return true;
						}
					}
					else if(cboGroup.SelectedIndex != 1 && DefaultViewModel.Item.Content!="0")
					{
						return true;
					}

					if (cboCountDirection.SelectedValue != DefaultViewModel.Item.CountDesc.ToString())
					{
						return true;
					}
					
					VersionItemViewModel o = DefaultViewModel.Versions[iVersionIndex];

					if(txtMeterNr.Text != o.MeterNr)
					{
						return true;
					}
					
					// The text is compared with the number's current-culture string; a different
					// spelling of the same value counts as a change.
					if(txtStartQuantity.Text != o.StartQuantity.ToString())
					{
						return true;
					}
					
					if(o.InstallTime.Date != dprInstallTime.Date)
					{
						return true;
					}
					if(o.InstallTime.TimeOfDay != tprInstallTime.Time)
					{
						return true;
					}
				}
				else
				{
					//Kein Eintrag vorhanden...
					
					if (!String.IsNullOrEmpty(txtTitle.Text))
					{
						return true;
					}
					
					if (!String.IsNullOrEmpty(txtDescription.Text))
					{
						return true;
					}
					
					if (cboCategory.SelectedIndex > 1)
					{
						return true;
					}
					
					if (cboCategory.SelectedIndex == 1 && !String.IsNullOrEmpty(txtCategory.Text))
					{
						return true;
					}
					
					if (!string.IsNullOrEmpty(SImagePath) && SImagePath != MainDataSource.DefaultImagePath)
					{
						return true;
					}
					
					if (cboGroup.SelectedIndex > 1)
					{
						return true;
					}

					if (cboGroup.SelectedIndex==0)
					{
						//keine Änderung
					}

					if (cboCountDirection.SelectedIndex != 0)
					{
						return true;
					}
					
					if(!string.IsNullOrEmpty(txtMeterNr.Text))
					{
						return true;
					}
					
					if(!String.IsNullOrEmpty(txtStartQuantity.Text))
					{
						return true;
					}
				}
			}
			catch(Exception ex)
			{
				;
				AppGlobal.ErrorHandler(ex, "", true, true, "");
			}
			return false;
		}
		
		private void SetUI ()
		{
			try
			{
				// From 480 wide, time sits next to the date in row 6; narrower, it moves to row 7.
				// WidthRequest tells which layout is active, so repeated size events do no work.
				if (Width >= 480)
				{
					if (dprInstallTime.WidthRequest != 130)
					{
						dprInstallTime.WidthRequest = 130;
						dprInstallTime.HorizontalOptions=LayoutOptions.Start;
						tprInstallTime.HorizontalOptions=LayoutOptions.Start;
						tprInstallTime.WidthRequest = 95;
						tprInstallTime.Margin=new Thickness(135, 5, 0, 0);
						Grid.SetRow(tprInstallTime, 6);
					}
				}
				else if (dprInstallTime.WidthRequest != -1)
				{
					dprInstallTime.WidthRequest = -1;
					dprInstallTime.HorizontalOptions=LayoutOptions.Fill;
					tprInstallTime.HorizontalOptions=LayoutOptions.Fill;
					tprInstallTime.WidthRequest = -1;
					tprInstallTime.Margin=new Thickness(0, 5, 0, 0);
					Grid.SetRow(tprInstallTime, 7);
				}
			}
			catch
			{
				;
			}
		}
		
	}
}
