/*
 * Holds build version details and formats the commit time, read as whole seconds, as
 * minute-precision text.
 */
using System;
using Fenleno.Utils;

namespace Torrevan.Data.Config
{
	/// <summary>
	/// 包体版本显示结构
	/// </summary>
	[Serializable]
	public struct ApplicationVersionCfgData
	{
		public string commitId;
		public string commitDate;
		public string buildVersionCode;

		public string GetLastCommitDate()
		{
			// An empty or unparsable commitDate leaves number at 0; multiplying by TicksPerSecond
			// treats the value as seconds.
			long.TryParse(commitDate, out long number);
			return TimeTool.GetDateTimeByTimeStamp(number * TimeSpan.TicksPerSecond).ToString("yyyy/MM/dd HH:mm");
		}
	}
}
