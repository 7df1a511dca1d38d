using System.Collections.Generic;

namespace ResourceManagement.Models
{
	/// <summary>
	/// Sub-forms request: ClientTag and a plain string Data, the shape of GetCategoriesReqObject.
	/// </summary>
	public class TypeRequestObject : GetCategoriesReqObject
	{
	}

	public class TypeResponseObject
	{
		public string AcknowledgeType { get; set; }
		public object Message { get; set; }
		public object MessageType { get; set; }
		public object ResponseId { get; set; }
		public object SessionToken { get; set; }
		public List<TypeResponseObjectData> Data { get; set; }
		public int TotalRecords { get; set; }
	}

	/// <summary>
	/// One sub-form. The status screens read its id as SubFormId and the bed poll screens as
	/// ResourceTypeId; both are the same value.
	/// </summary>
	public class TypeResponseObjectData
	{
		public string SubFormId { get; set; }
		public string SubFormName { get; set; }
		public string ResourceTypeId => SubFormId;
	}
}
