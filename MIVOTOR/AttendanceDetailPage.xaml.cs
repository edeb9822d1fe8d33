/*
 * Shows one session's details and its candidate list, and posts the attendance marks back to the
 * server. The Session passed to the constructor fills the header labels and is kept in
 * currentSession, whose SessionID builds the candidate-list query. LoadData fetches that list each
 * time the page appears or is pulled to refresh, and binds it to listView. Submitting reads the
 * bound list back, posts every candidate as JSON, then refetches the list with the same query and
 * shows the server's reply. frameBusy is shown while a request runs and hidden again on each path
 * out of the request code.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MIVOTOR.Models;
using MIVOTOR.Common;

namespace MIVOTOR
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttendanceDetailPage : BaseContentPage
	{
        /// <summary>
        /// Set only by the Session constructor; LoadData and the submit handler read its SessionID.
        /// </summary>
        Session currentSession;

        /// <summary>
        /// Only loads the XAML and hides the busy frame; no back tap, refresh command or session is
        /// set up here.
        /// </summary>
        public AttendanceDetailPage()
        {
            InitializeComponent();
            frameBusy.IsVisible = false;
		}

        public AttendanceDetailPage(Session session)
        {
            InitializeComponent();
            btnBack.SetTap(new Command(() =>
            {
                Navigation.PopAsync();
            }));
            // LoadData is async void, so it returns at its first await and IsRefreshing is cleared
            // before the data arrives; frameBusy shows progress instead.
            listView.RefreshCommand = new Command(() =>
            {
                LoadData();
                listView.IsRefreshing = false;
            });
            frameBusy.IsVisible = false;
            currentSession = session;
            lblSessionID.Text = session.SessionID;
            lblProgInfo.Text = session.ProgramInfo;
            // Day, abbreviated month name and four-digit year, using the current culture.
            lblStartDate.Text = string.Format("{0:dd MMM yyyy}", session.StartDate);
            lblEndDate.Text = string.Format("{0:dd MMM yyyy}", session.EndDate);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The navigation bar is hidden, so btnBack's tap is how this page pops itself.
            NavigationPage.SetHasNavigationBar(this, false);

            // Runs on every appearance, including when returning to this page, so the list is
            // refetched each time.
            LoadData();
        }

        /// <summary>
        /// Any exception, including failed JSON parsing, is caught here, because an async void
        /// method's errors cannot reach a caller.
        /// </summary>
        async void LoadData()
        {
            try
            {
                frameBusy.IsVisible = true;
                using (HttpClient client = new HttpClient())
                {
                    // The session ID is appended unescaped after the constant and "SessionId=".
                    string uri = string.Format("{0}{1}{2}", Constants.GET_CANDIDATE_LIST_URL, "SessionId=", currentSession.SessionID);
                    HttpResponseMessage response = await client.GetAsync(uri);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string content = response.Content.ReadAsStringAsync().Result;

                        // An empty body keeps whatever list was bound before.
                        if (!string.IsNullOrEmpty(content))
                        {
                            listView.ItemsSource = null;
                            var candidates = JsonConvert.DeserializeObject<List<Candidate>>(content);
                            listView.ItemsSource = candidates;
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
                        // Any status other than 200, including server errors, gets the same
                        // connection warning.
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
        /// Works on the list currently bound to listView; if ItemsSource is not a
        /// List&lt;Candidate&gt;, such as before the first successful load, nothing is sent.
        /// </summary>
        async void BtnSubmit_ClickedAsync(object sender, EventArgs e)
        {
            var candidates = listView.ItemsSource as List<Candidate>;

            if (candidates != null)
            {
                try
                {
                    frameBusy.IsVisible = true;
                    using (HttpClient client = new HttpClient())
                    {
                        var request = new List<object>();
                        foreach (var candidate in candidates)
                        {
                            // Both IsPresent and CandidateStatus carry the IsPresent value; the
                            // dates are sent as ToString text in the current culture's format.
                            var attd = new
                            {
                                MSPIN = candidate.MSPIN,
                                CandidateName = candidate.Name,
                                StartDate = candidate.StartDate.ToString(),
                                EndDate = candidate.EndDate.ToString(),
                                IsPresent = candidate.IsPresent,
                                CandidateStatus = candidate.IsPresent,
                                AgencyCode = candidate.AgencyCode
                            };
                            request.Add(attd);
                        }

                        var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PostAsync(Constants.UPDATE_ATTENDANCE_URL, content);

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            string res = response.Content.ReadAsStringAsync().Result;

                            // An empty reply ends here without refetching or showing any message.
                            if(!string.IsNullOrEmpty(res))
                            {
                                string uri = string.Format("{0}{1}{2}", Constants.GET_CANDIDATE_LIST_URL, "SessionId=", currentSession.SessionID);
                                // A failed or empty refetch leaves the old list bound, but the
                                // server's reply is still shown below.
                                response = await client.GetAsync(uri);

                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    string content2 = response.Content.ReadAsStringAsync().Result;

                                    if (!string.IsNullOrEmpty(content2))
                                    {
                                        listView.ItemsSource = null;
                                        candidates = JsonConvert.DeserializeObject<List<Candidate>>(content2);
                                        listView.ItemsSource = candidates;
                                    }
                                }

                                frameBusy.IsVisible = false;
                                // The update response text is shown to the user as returned.
                                showMessage("Attendance Update", res, "Close");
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
        }
    }
}
