/*
 * Base for the server-backed models: Id and the Type tag are excluded from JSON, and equality and
 * hashing use Id alone.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace FenreTia.Models
{
    public class BaseModel : IEquatable<BaseModel>, INotifyPropertyChanged
    {
        [JsonIgnore]
        public string Id { get; set; }

        [JsonIgnore]
        public string Type { get; protected set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (null != changed)
                changed(this, new PropertyChangedEventArgs(propertyName));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseModel);
        }

        public bool Equals(BaseModel other)
        {
            if (null == other)
            { return false; }

            // Only Id is compared, so a City and a Product whose Ids are both empty count as
            // equal.
            return this.Id == other.Id;
        }

        public override int GetHashCode()
        {
            // Id must be non-null here or the call throws.
            return Id.GetHashCode();
        }
    }
}
