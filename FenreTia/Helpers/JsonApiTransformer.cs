/*
 * Converts BaseModel objects to and from JSON:API-style envelopes, where the model itself is the
 * attributes block and its Id and Type sit beside it. Serializing wraps one model or a list.
 * Deserializing returns the attributes objects with the envelope Id copied back into them. For
 * lists, each Product is also linked to its Reseller from the included items. Meta carries the
 * server's corrected search filter, and Relationships has no members.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Evdelia;
using FenreTia.Models;

namespace FenreTia.Helpers
{
    public class JsonApiTransformer
    {      
        //Serialization en mass
        public static JsonApiObject<T, Meta, Relationships> modelToJsonApi<T>(T modelObj) where T : BaseModel
        {
            // Only Id, Type and the model are set; Meta and Relationships stay unset.
            return new JsonApiObject<T, Meta, Relationships>
            {
                Data = new Data<T, Meta, Relationships>
                {
                    Id = modelObj.Id,
                    Type = modelObj.Type,
                    Attributes = modelObj
                }
            };
        }

        public static JsonApiObjects<T, Meta, Relationships> modelsToJsonApi<T>(List<T> modelsObj) where T : BaseModel
        {
            List<Data<T, Meta, Relationships>> jsonArray = new List<Data<T, Meta, Relationships>>();
            foreach (T modelObj in modelsObj)
            {
                Data<T, Meta, Relationships> jsonApiData = new Data<T, Meta, Relationships>
                {
                    Id = modelObj.Id,
                    Type = modelObj.Type,
                    Attributes = modelObj
                };
                jsonArray.Add(jsonApiData);
            }

            return new JsonApiObjects<T, Meta, Relationships>
            {
                Data = jsonArray
            };
        }

        //Deserialization in mass
        public static T jsonApiToModel<T>(JsonApiObject<T, Meta, Relationships> JsonApi) where T : BaseModel
        {
            T serviceObject = default(T);
            // A null Data yields default(T), which is null for class models.
            if (JsonApi.Data != null)
            {
                serviceObject = JsonApi.Data.Attributes;
                // JSON:API keeps the Id outside attributes, so it has to be copied onto the model
                // by hand.
                serviceObject.Id = JsonApi.Data.Id;
            }

            return serviceObject;
        }

        public static List<T> jsonApiToModels<T>(JsonApiObjects<T, Meta, Relationships> JsonApi) where T : BaseModel
        {
            List<T> serviceObjects = new List<T>();
            foreach (Data<T, Meta, Relationships> jsonApiData in JsonApi.Data)
            {
                T serviceObject = default(T);
                // A null entry is added to the result as a null element.
                if (jsonApiData != null)
                {
                    serviceObject = jsonApiData.Attributes;
                    serviceObject.Id = jsonApiData.Id;
                }

                // ResellerId is turned into a string and compared with each included Reseller's
                // Id. For example, ResellerId 7 matches Id "7". The first match is linked, and
                // with no match Reseller stays as it was.
                if (JsonApi.Included != null && serviceObject is Product)
                {
                    //Case of Product included Reseller
                    Product product = serviceObject as Product;
                    foreach (var item in JsonApi.Included)
                    {
                        if (item is Reseller)
                        {
                            Reseller reseller = item as Reseller;
                            if (reseller.Id == product.ResellerId.ToString())
                            {
                                product.Reseller = reseller;
                                break;
                            }
                        }
                    }
                }

                serviceObjects.Add(serviceObject);
            }

            return serviceObjects;
        }
    }

    public class Meta
    {
        /// <summary>
        /// Maps the JSON key corrected_filter.
        /// </summary>
        [JsonProperty("corrected_filter")] public string CorrectedSearchFilter { get; set; }
    }

    public class Relationships { }
}
