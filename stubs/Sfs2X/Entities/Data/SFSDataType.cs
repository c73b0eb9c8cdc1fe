// Stand-in for Sfs2X.Entities.Data.SFSDataType (SmartFoxServer 2X client): the type codes of SFS values.
namespace Sfs2X.Entities.Data
{
	public enum SFSDataType
	{
		NULL, BOOL, BYTE, SHORT, INT, LONG, FLOAT, DOUBLE, UTF_STRING, BOOL_ARRAY, BYTE_ARRAY, SHORT_ARRAY, INT_ARRAY,
		LONG_ARRAY, FLOAT_ARRAY, DOUBLE_ARRAY, UTF_STRING_ARRAY, SFS_ARRAY, SFS_OBJECT, CLASS, TEXT
	}
}
