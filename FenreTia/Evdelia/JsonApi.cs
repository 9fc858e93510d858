using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evdelia
{
	#region Documents

	/// <summary>Parts shared by every JSON:API document: errors, included resources (as typed models) and meta.</summary>
	public abstract class JsonApiDocument<M>
	{
		/// <summary>
		/// Callers treat Errors == null as success, as the push listener does after PatchUser.
		/// </summary>
		[JsonProperty("errors")]
		public Error<M>[] Errors { get; set; }

		/// <summary>
		/// Newtonsoft fills these object entries with JObject values, so callers convert them to
		/// their models.
		/// </summary>
		[JsonProperty("included")]
		public List<object> Included { get; set; }

		[JsonProperty("meta")]
		public M Meta { get; set; }
	}

	/// <summary>
	/// Holds one resource, while JsonApiObjects holds a list. T types the attributes, R the
	/// relationships, and M every meta block.
	/// </summary>
	public class JsonApiObject<T, M, R> : JsonApiDocument<M>
	{
		[JsonProperty("data")]
		public Data<T, M, R> Data { get; set; }
	}

	public class JsonApiObjects<T, M, R> : JsonApiDocument<M>
	{
		[JsonProperty("data")]
		public List<Data<T, M, R>> Data { get; set; }
	}

	#endregion

	#region Resources

	public class Data<T, M, R>
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("attributes")]
		public T Attributes { get; set; }

		[JsonProperty("relationships")]
		public R Relationships { get; set; }

		[JsonProperty("meta")]
		public M Meta { get; set; }
	}

	public class Error<M>
	{
		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("detail")]
		public string Detail { get; set; }

		[JsonProperty("meta")]
		public M Meta { get; set; }
	}

	#endregion
}
