/*
 * Shows a searchable list of sessions for the current user's agency, fetched as JSON over HTTP.
 * The constructor wires the back button and pull-to-refresh. OnAppearing runs the first load once.
 * LoadData caches the full result in sessionList and then applies any search keyword.
 * Search_TextChanged filters that cached list without fetching again. Tapping a row opens a detail
 * page for that session.
 */
using MIVOTOR.Common;
using MIVOTOR.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace MIVOTOR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttendancePage : BaseContentPage
    {

        /// <summary>
        /// Holds the latest search text so a reload keeps the current filter.
        /// </summary>
        string keyWord;
        /// <summary>
        /// Cleared on the first appearance so that returning from the detail page does not fetch
        /// again.
        /// </summary>
        private bool shouldLoadData = true;

        List<Session> sessionList = new List<Session>();

        public AttendancePage()
        {
            InitializeComponent();
            Commands.SetTap(btnBack, new Xamarin.Forms.Command(() =>
            {
                Navigation.PopAsync();
            }));

            listView.RefreshCommand = new Xamarin.Forms.Command(() =>
            {
                LoadData();
                // LoadData is async void and is not awaited, so the refresh spinner is cleared
                // right away, before the request finishes.
                listView.IsRefreshing = false;
            });

            frameBusy.IsVisible = false;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);

            if (shouldLoadData)
            {
                shouldLoadData = false;
                LoadData();
            }
        }
        private async void LoadData()
        {
            try
            {
                frameBusy.IsVisible = true;

                using (var client = new HttpClient())
                {
                    // The agency parameter is appended directly to the constant, so
                    // GET_SESSION_LIST_URL must already end with "?" or "&".
                    var url = string.Format("{0}Agency_Id={1}",
                        Constants.GET_SESSION_LIST_URL,
                            Constants.getInstance().CurrentUser.Agency_Id.ToString());

                    var result = await client.GetAsync(url);
                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        var response = result.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(response))
                        {
                            listView.ItemsSource = null;

                            sessionList = JsonConvert.DeserializeObject<List<Session>>(response);
                            if (string.IsNullOrWhiteSpace(keyWord))
                            {
                                listView.ItemsSource = sessionList;
                            }
                            else
                            {


                                // Contains is a case-sensitive substring match, so the keyword
                                // "yoga" would not match "Yoga Basics".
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
                // Any failure lands here, including a JSON parse error, and it shows the same
                // connection warning.
                frameBusy.IsVisible = false;
                showMessage("Warning", "Please check your internet connection", "Close");

            }




        }


        private void Listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            // Reads SelectedItem rather than e.Item.
            var selectedSession = listView.SelectedItem as Session;
            Navigation.PushAsync(new AttendanceDetailPage(selectedSession));
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            keyWord = e.NewTextValue;
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                listView.ItemsSource = sessionList;
            }
            else
            {

                // Uses the same filter as LoadData, applied to the cached list only.
                listView.ItemsSource = sessionList.Where(i => i.ProgramInfo.Contains(e.NewTextValue));
            }
        }

    }

}
