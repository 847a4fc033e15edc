using System;

namespace Selvania.Frame.Mvvm
{
    /// <summary>
    /// 标记由其他属性计算得出的属性（仅作标记，不参与存储）
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ComputedAttribute : Attribute
    {
    }
}
