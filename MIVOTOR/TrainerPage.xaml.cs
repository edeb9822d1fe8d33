/*
 * Lists the current user's agency sessions, filters them by a search text and reassigns a
 * session's faculty through a popup. Each time the page appears, sessions and faculty are fetched
 * over HTTP into sessionList and facultyList. Tapping a session's faculty area records
 * selectedSession and pre-checks that session's current faculty in the popup, and tapping a
 * faculty row changes selectedFaculty. OK then posts the pair and reloads the sessions. keyWord is
 * shared by every method that rebinds the session list, so reloads keep the user's filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MIVOTOR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainerPage : Common.BaseContentPage
    {
        /// <summary>
        /// The last search text. LoadData, Faculty_Tapped and UpdateFaculty reapply it, so the
        /// shown list stays filtered.
        /// </summary>
        string keyWord;
        Models.Session selectedSession;
        Models.Faculty selectedFaculty;
        /// <summary>
        /// The faculty row layout now drawn as checked. It is kept so that the next selection can
        /// uncheck it.
        /// </summary>
        AbsoluteLayout selectedItem;

        /// <summary>
        /// Both lists start empty and are replaced wholesale by each successful load, not merged.
        /// </summary>
        List<Models.Session> sessionList = new List<Models.Session>();
        List<Models.Faculty> facultyList = new List<Models.Faculty>();

        public TrainerPage()
        {
            InitializeComponent();
            XamEffects.Commands.SetTap(btnBack, new Command(()=> {
                Navigation.PopAsync();
            }));

            // LoadData is async void and is not awaited, so IsRefreshing is cleared as soon as the
            // request starts, not when it ends.
            listView.RefreshCommand = new Command(()=> {
                LoadData();
                listView.IsRefreshing = false;
            });
			// Closes the popup without posting. selectedSession and selectedFaculty keep their
			// values.
			XamEffects.Commands.SetTap(btnCancel, new Command(() => {
                facultyWindow.IsVisible = false;
			}));
			// UpdateFaculty returns without a request unless both a session and a faculty are
			// selected.
			XamEffects.Commands.SetTap(btnOk, new Command(() => {
                facultyWindow.IsVisible = false;
                UpdateFaculty();
			}));

            facultyWindow.IsVisible = false;
            frameBusy.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasNavigationBar(this, false);
            // The two loads start one after the other without awaiting, so their requests run
            // concurrently. Both repeat whenever the page reappears.
            LoadData();
            LoadFaculty();
        }

        /// <summary>
        /// Fetches the sessions by appending the agency id to the list URL. On a 200 response with
        /// a non-empty body it replaces sessionList and rebinds it through keyWord. A non-200
        /// status or an exception shows the connection warning. An empty body only hides the busy
        /// overlay.
        /// </summary>
        async void LoadData()
        {
            try
            {
                frameBusy.IsVisible = true;

                using (var client = new System.Net.Http.HttpClient())
                {
                    var url = $"{Common.Constants.GET_SESSION_LIST_URL}Agency_Id={Common.Constants.getInstance().CurrentUser.Agency_Id.ToString()}";
                    var response = await client.GetAsync(url);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // .Result blocks until the body is read.
                        string res = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(res))
                        {
                            listView.ItemsSource = null;
                            sessionList = JsonConvert.DeserializeObject<List<Models.Session>>(res);

                            if (string.IsNullOrWhiteSpace(keyWord))
                            {
                                listView.ItemsSource = sessionList;
                            }
                            else
                            {
                                // String.Contains is ordinal and case-sensitive, so "Safety" does
                                // not match a search for "safety". Where is lazy, and the list
                                // enumerates it when binding.
                                listView.ItemsSource = sessionList.Where(i => i.ProgramInfo.Contains(keyWord));
                            }

                            frameBusy.IsVisible = false;
                        }
                        else
                        {
                            frameBusy.IsVisible = false;
                        }
                    }
                    else
                    {
                        frameBusy.IsVisible = false;
                        showMessage("Warning", "Please check your internet connection", "Close");
                    }
                }
            }
            catch (Exception)
            {
                frameBusy.IsVisible = false;
                showMessage("Warning", "Please check your internet connection", "Close");
            }
            
        }

        /// <summary>
        /// Follows the same pattern as LoadData for faculty, but shows no busy overlay and no
        /// message. Any failure leaves facultyList as it was.
        /// </summary>
        async void LoadFaculty()
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    var url = $"{Common.Constants.GET_FACULTY_LIST_URL}Agency_Id={Common.Constants.getInstance().CurrentUser.Agency_Id.ToString()}";
                    var response = await client.GetAsync(url);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string res = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(res))
                        {
                            facultyListView.ItemsSource = null;
                            facultyList = JsonConvert.DeserializeObject<List<Models.Faculty>>(res);

                            facultyListView.ItemsSource = facultyList;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// The tapped StackLayout's ClassId carries a SessionID, and it is looked up in the same
        /// filtered view the list shows. First throws if nothing matches.
        /// </summary>
        void Faculty_Tapped(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(keyWord))
            {
                selectedSession = sessionList.Where(i => i.SessionID.Equals((sender as StackLayout).ClassId)).First();
            }
            else
            {
                selectedSession = sessionList.Where(i => i.ProgramInfo.Contains(keyWord)).Where(i => i.SessionID.Equals((sender as StackLayout).ClassId)).First();
            }

            // Faculty ids are compared as text. For example, a Faculty_Id of 7 matches only a row
            // whose ClassId is "7".
            var facultyID = selectedSession.Faculty_Id.ToString();
            // A faculty chosen for another session is not carried over to this one.
            if (selectedItem != null)
            {
                setChecked(selectedItem, false);
            }
            selectedFaculty = null;
            // Finds the list's realized cells by looking up a property named TemplatedItems
            // through reflection. If no such property exists, no row is pre-checked.
            var templatedItemsProperty = facultyListView.GetType().GetRuntimeProperties().FirstOrDefault(info => info.Name == "TemplatedItems");
            if (templatedItemsProperty != null)
            {
                // Cells exist only for items that have been templated. If the session's faculty
                // has no cell yet, nothing is checked, and OK posts nothing until one is chosen.
                var templatedItems = templatedItemsProperty.GetValue(facultyListView) as ITemplatedItemsList<Cell>;
                foreach (Cell cell in templatedItems)
                {
					// Each cell is expected to be a ViewCell whose root view is an AbsoluteLayout
					// whose ClassId holds a faculty id.
					var al = (cell as ViewCell).View as AbsoluteLayout;
					if (al.ClassId.Equals(facultyID))
					{
                        if (selectedItem != null)
                        {
                            setChecked(selectedItem, false);
                        }

						selectedItem = al;
                        // After the match, selectedFaculty comes from facultyList, so OK posts the
                        // session's current faculty unless the user picks another.
                        selectedFaculty = facultyList.Where(f => f.Faculty_Id.ToString().Equals(facultyID)).First();
						setChecked(selectedItem, true);

                        break;
					}
                }
            }

            facultyWindow.IsVisible = true;
        }

		/// <summary>
		/// The sender is the tapped row's AbsoluteLayout. Its ClassId picks the faculty from
		/// facultyList, and the previous row is unchecked first so that only one row shows as
		/// checked.
		/// </summary>
		void FacultyList_ItemTapped(object sender, EventArgs e)
		{
            if (selectedItem != null)
            {
                setChecked(selectedItem, false);
            }

            selectedItem = (sender as AbsoluteLayout);
			selectedFaculty = facultyList.Where(f => f.Faculty_Id.ToString().Equals(selectedItem.ClassId)).First();
			setChecked(selectedItem, true);
		}

        /// <summary>
        /// Child 0 is the checked mark and child 1 the unchecked mark, shown opposite each other.
        /// The layout must have at least two children.
        /// </summary>
        void setChecked(AbsoluteLayout item, bool value)
        {
			item.Children[0].IsVisible = value;
			item.Children[1].IsVisible = !value;
		}

		/// <summary>
		/// Refilters the already loaded sessionList locally with no request. Empty or whitespace
		/// text shows every session.
		/// </summary>
		void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            keyWord = e.NewTextValue;
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                listView.ItemsSource = sessionList;
            }
            else
            {
                listView.ItemsSource = sessionList.Where(i => i.ProgramInfo.Contains(e.NewTextValue));
            }
        }

        /// <summary>
        /// Posts the selected session's fields with the chosen faculty's code, name and id as JSON.
        /// The dates are sent through ToString, so their format follows the device culture.
        /// </summary>
        async void UpdateFaculty()
        {
            if (selectedSession != null && selectedFaculty != null)
            {
                try
                {
                    frameBusy.IsVisible = true;

                    using (var client = new System.Net.Http.HttpClient())
                    {
                        var data = new
						{
							Duration = selectedSession.Duration,
							EndDate = selectedSession.EndDate.ToString(),
                            FacultyCode = selectedFaculty.FacultyCode,
                            FacultyName = selectedFaculty.FacultyName,
							Faculty_Id = selectedFaculty.Faculty_Id,
							ProgramCode = selectedSession.ProgramCode,
							ProgramName = selectedSession.ProgramName,
							SessionID = selectedSession.SessionID,
							StartDate = selectedSession.StartDate.ToString(),
							User_Id = selectedSession.User_Id,
						};

                        var stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(Common.Constants.UPDATE_FACULTY_URL, stringContent);

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            // The response body is kept, because it becomes the text of the
                            // success message.
                            string res = response.Content.ReadAsStringAsync().Result;
                            // An empty body on a 200 response shows no message.
                            if (!string.IsNullOrEmpty(res))
                            {
                                // Reloads the sessions the same way LoadData does so the new
                                // faculty appears. If this reload fails, nothing is shown and the
                                // list stays as it was.
                                var url = $"{Common.Constants.GET_SESSION_LIST_URL}Agency_Id={Common.Constants.getInstance().CurrentUser.Agency_Id.ToString()}";
                                response = await client.GetAsync(url);

                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    string r = response.Content.ReadAsStringAsync().Result;
                                    if (!string.IsNullOrEmpty(r))
                                    {
                                        listView.ItemsSource = null;
                                        sessionList = JsonConvert.DeserializeObject<List<Models.Session>>(r);

                                        if (string.IsNullOrWhiteSpace(keyWord))
                                        {
                                            listView.ItemsSource = sessionList;
                                        }
                                        else
                                        {
                                            listView.ItemsSource = sessionList.Where(i => i.ProgramInfo.Contains(keyWord));
                                        }
                                    }
                                }

                                frameBusy.IsVisible = false;

                                // Shows the server's response body as it is, after the reload
                                // attempt.
                                showMessage("Facutly Update", res, "Close");
                            }
                            else
                            {
                                frameBusy.IsVisible = false;
                            }
                        }
						else
						{
                            frameBusy.IsVisible = false;

							// A non-200 response to the update post shows the same connection
							// warning as a network failure.
							showMessage("Warning", "Please check your internet connection", "Close");
                        }
                    }
                }
                catch (Exception)
                {
                    frameBusy.IsVisible = false;

                    showMessage("Warning", "Please check your internet connection", "Close");
                }

            }
        }
    }
}
