namespace TaldaRio {
	/// <summary>
	/// ForceSerialize asks for the field to be written out regardless.
	/// </summary>
	public interface IHashableField {
		bool ForceSerialize { get; }
		object Value { get; set; }
	}
}
