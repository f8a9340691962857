using System;

namespace SolmeRo.Common;

/// <summary>
/// 应用初始化参数
/// </summary>
public class AppInitParameter
{
    /// <summary>
    /// 应用程序名称
    /// </summary>
    public string? AppName { get; set; }
    /// <summary>
    /// 应用程序guid
    /// </summary>
    public Guid AppGuid { get; set; }
    /// <summary>
    /// 应用程序版本
    /// </summary>
    public Version? AppVersion { get; set; }

    /// <summary>
    /// 测试等级
    /// </summary>
    public string? AppBeta { get; set; }
}
