/*
 * Builds a push notification from the raw payload dictionary and later acts on it in the UI. The
 * constructor reads title and body texts from the JSON string under "notification". From the JSON
 * under "custom" it then either stores product ids in the shared IDataServices or records a
 * destination. ManagePushNotification then shows an alert and, by destinationType, opens a
 * section, a web page, the find page or the notifications list.
 */
using System;
using System.Collections.Generic;
using FreshMvvm;
using Newtonsoft.Json.Linq;
using FenreTia.Helpers;
using FenreTia.PageModels;
using FenreTia.Pages;
using FenreTia.Services;
using Xamarin.Forms;

namespace FenreTia.Models
{
    public class PushNotification
    {
        public int EvdeliaPushId { get; set; }

        public string Title { get; set; }

        public string TitleKey { get; set; }

        public List<string> TitleArgs { get; set; }

        public string Body { get; set; }

        public string BodyKey { get; set; }

        public List<string> BodyArgs { get; set; }

        public int Badge { get; set; }

        public List<string> ProductsIds { get; set; }

        /// <summary>
        /// These stay null unless the custom data has a destination and no products_ids; a null
        /// destinationType sends ManagePushNotification to its fallback branch.
        /// </summary>
        public string destinationType { get; set; }
        public string destinationSection { get; set; }
        public string destinationUri { get; set; }

        public PushNotification(IDictionary<string, object> payload)
        {
            try
            {
                JObject customProperty = null;

                if (payload.ContainsKey("notification"))
                {
                    try
                    {
                        JObject body = JObject.Parse((string)payload["notification"]);
                        if (body != null)
                        {
                            Title = (string)body["title"];
                            TitleKey = (string)body["title_loc_key"];
                            TitleArgs = body["title_loc_args"]?.ToObject<List<string>>();

                            // Body comes from the top-level "message" entry, not from the
                            // notification JSON; if that key is missing, the KeyNotFoundException
                            // skips BodyKey, BodyArgs and the custom data.
                            Body = (string)payload["message"];
                            BodyKey = (string)body["body_loc_key"];
                            BodyArgs = body["body_loc_args"]?.ToObject<List<string>>();
                        }

                        // Parsed only when "notification" exists, so without it customProperty
                        // stays null and no product ids or destination are read.
                        customProperty = JObject.Parse((string)payload["custom"]);
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                    }
                }


                // products_ids takes priority over destination; when present, the ids are also
                // handed to the shared data service.
                var container = FreshIOC.Container.Resolve<IDataServices>();

                if (customProperty != null && customProperty["products_ids"] != null)
                {
                    ProductsIds = customProperty["products_ids"].ToObject<List<string>>();
                    container.ProductsIds = ProductsIds;
                }
                else if (customProperty != null && customProperty["destination"] != null)
                {
                    JToken destination = customProperty["destination"];
                    destinationType = (string)destination["type"];
                    destinationSection = (string)destination["section"];
                    destinationUri = (string)destination["uri"];
                }
            }
            catch (InvalidCastException)
            {
            }
        }

        public void ManagePushNotification(ICacheServices cacheService)
        {
            // Manage the notification
            Device.BeginInvokeOnMainThread(async () =>
            {
                BasePage currentPage = App.CurrentApp.Navigation.CurrentPage as BasePage;
                BasePageModel currentModel = currentPage.GetModel() as BasePageModel;

                // "none" shows a one-button alert and does nothing else.
                if(destinationType == "none" )
                {
                    await currentPage.DisplayAlert(Title, Body, "Ok");
                }
                else if(destinationType == "section")
                {
                    // A two-button DisplayAlert returns true only for the accept button, so
                    // navigation happens only after "Vai"; an unknown section name is ignored.
                    if(await currentPage.DisplayAlert(Title, Body, "Vai", "Annulla"))
                    {
                        if(destinationSection != null)
                        {
                            if(destinationSection == "notifications")
                            {
                                currentModel.DisplayNotificationsPage();
                            }
                            else if(destinationSection == "valuation")
                            {
                                currentModel.OpenTab(typeof(ValuationPageModel));
                            }
                            else if(destinationSection == "search")
                            {
                                currentModel.OpenTab(typeof(FindPageModel));
                            }
                        }
                        
                    }
                }
                else if(destinationType == "uri")
                {
                    if (await currentPage.DisplayAlert(Title, Body, "Visualizza", "Annulla"))
                    {
                        // Only a non-empty string that TUUtils.IsValidUri accepts is opened.
                        if(destinationUri != null && destinationUri != "" && !String.IsNullOrEmpty(destinationUri) && Helpers.TUUtils.IsValidUri(destinationUri))
                        {
                            await currentModel.openWebPage(destinationUri);
                        }
                    }
                }
                else //Avviso come ultima scelta
                {
                    // Fallback for a null or unrecognized destinationType, such as a payload with
                    // products_ids; here the alert is shown on the navigation's current page
                    // directly.
                    if (await App.CurrentApp.Navigation.CurrentPage.DisplayAlert(Title, Body, "Visualizza", "Annulla"))
                    {
                        if (BodyKey != null)
                        {
                            // A body key containing "single" opens the find page with the first
                            // argument that is not an integer, with quotes stripped: ["3",
                            // "\"abc\""] gives abc; if every argument is numeric, the search text
                            // is empty.
                            if (BodyKey.Contains("single"))
                            {
                                string searchText = "";
                                foreach (string arg in BodyArgs)
                                {
                                    if (!int.TryParse(arg, out _))
                                    {
                                        searchText = arg.Replace("\"", "");
                                        break;
                                    }
                                }

                                currentModel.DisplayFindPageWithNotification(searchText);
                            }
                            else
                            {
                                // Any other body key goes to the notifications list; a null
                                // BodyKey does nothing after the alert.
                                currentModel.DisplayNotificationsPage();
                            }
                        }
                    }
                }
            });
        }
    }
}
