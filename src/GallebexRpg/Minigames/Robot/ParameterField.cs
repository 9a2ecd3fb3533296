using System;

namespace GallebexRpg.Minigames.Robot
{
    /// <summary>
    /// Types of parameters that can be configured for blocks
    /// </summary>
    [Serializable]
    public enum ParameterType
    {
        /// <summary>
        /// Members carry no explicit values, so any change in order alters the numbers already
        /// saved with block parameters.
        /// </summary>
        Int,
        Float,
        Bool,
        Enum,
        String
    }
    
    /// <summary>
    /// Interface for UI controls that bind to a parameter
    /// </summary>
    public interface IParameterField
    {
        /// <summary>
        /// Bind and Unbind are expected to pair, so a field is unbound before being bound to other
        /// data.
        /// </summary>
        void Bind(ParameterData data);
        void Unbind();
    }
}
