namespace ExcelToJson
{
    public enum JSON_TYPE
    {
        /// <summary>
        /// ERROR is zero, so a default or unset JSON_TYPE reads as an error rather than a valid
        /// marker.
        /// </summary>
        ERROR = 0,
        JSON_OUTPUT,
        JSON_VERSION,
        JSON_START,             // 文件开始
        JSON_END,               // 文件结束
        JSON_ARRAY_START,       // 数组开始
        JSON_ARRAY_END,         // 数组结束
        JSON_TABLE_START,       // 表数据开始
        JSON_TABLE_FIELD,       // 表字段行开始
        JSON_TABLE_VALUE,       // 表数据行开始
        JSON_TABLE_END,         // 表数据结束
        JSON_VALUE,             // 键值对表数据
    }
}
