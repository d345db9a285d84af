/*
 * Newtonsoft.Json models for a custom metadata namespace. They hold the namespace's name, scope,
 * display name and priority, plus its keys by fixed JSON names. Each C# property maps to the JSON
 * name in its JsonProperty attribute, which sometimes differs from the property name.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace RevitPlugin.Revit.Helpers.CustomMetadata
{
	internal class NamespaceResponseModel
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("scope")]
		public string Scope { get; set; }

		[JsonProperty("keys")]
		public Keys Keys { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }

		[JsonProperty("priority")]
		public long Priority { get; set; }
	}

	/// <summary>
	/// Only the six JSON key names listed map to properties. Under Newtonsoft's default settings,
	/// other keys in the JSON are skipped during deserialization.
	/// </summary>
	public class Keys
	{
		/// <summary>
		/// NullValueHandling.Ignore leaves the property null when the JSON value is null, and omits
		/// it when serializing. The JSON name "dataKey" maps to StringKey.
		/// </summary>
		[JsonProperty("dataKey", NullValueHandling = NullValueHandling.Ignore)]
		public Key StringKey { get; set; }

		[JsonProperty("filemetadata", NullValueHandling = NullValueHandling.Ignore)]
		public Filemetadata Filemetadata { get; set; }

		/// <summary>
		/// "int-key" is read into the Filemetadata shape (type, displayName, priority), not into
		/// Key.
		/// </summary>
		[JsonProperty("int-key", NullValueHandling = NullValueHandling.Ignore)]
		public Filemetadata IntKey { get; set; }

		[JsonProperty("decimal-key", NullValueHandling = NullValueHandling.Ignore)]
		public Key DecimalKey { get; set; }

		[JsonProperty("date-key", NullValueHandling = NullValueHandling.Ignore)]
		public Key DateKey { get; set; }

		[JsonProperty("enum-key", NullValueHandling = NullValueHandling.Ignore)]
		public EnumKey EnumKey { get; set; }
	}

	public class Key
	{
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("priority")]
		public long Priority { get; set; }
	}

	/// <summary>
	/// Data holds the list of allowed values for an enum-typed key.
	/// </summary>
	public class EnumKey
	{
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("data")]
		public List<string> Data { get; set; }

		[JsonProperty("priority")]
		public long Priority { get; set; }
	}

	public class Filemetadata
	{
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
		public string DisplayName { get; set; }

		[JsonProperty("priority")]
		public long Priority { get; set; }
	}
}
