using System;
using System.Collections;

namespace WELTETIX.Misc.Util
{
    /// <summary>Name and value type of a parameter an object accepts.</summary>
    [Serializable]
    public class ParameterInfo
    {
        public ParameterInfo(string name, Type type) { Name = name; Type = type; }
        public string Name { get; private set; }
        public Type Type { get; private set; }
    }

    [Serializable]
    public class Parameter
    {
        public Parameter(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public interface ISetGetParameter
    {
        ParameterInfo[] GetParameterInfos();
        void SetParameter(string name, object value);
        object GetParameter(string name);
        Parameter[] GetParameters();
    }

    public interface IParamDictionary
    {
        /// <summary>The value of a parameter, or null when it is not set.</summary>
        object this[string name] { get; set; }
        bool Contains(string name);
        bool IsParameterDefined(string name);
        void Add(string name, object value);
    }

    /// <summary>A serialisable set of named parameters; several values given to Add are kept as one object[].</summary>
    [Serializable]
    public abstract class ParamDictionaryBase : IParamDictionary, ICloneable
    {
        private Hashtable m_Dictionary = new Hashtable();

        public IDictionary Dictionary { get { return m_Dictionary; } }

        public object this[string name]
        {
            get { return m_Dictionary[name]; }
            set { m_Dictionary[name] = value; }
        }

        public bool Contains(string name) { return m_Dictionary.ContainsKey(name); }

        public bool IsParameterDefined(string name) { return Contains(name); }

        public void Add(string name, object value) { m_Dictionary[name] = value; }

        public void Add(string name, params object[] values) { m_Dictionary[name] = values; }

        public abstract ParameterInfo[] GetParameterInfos();

        /// <summary>A copy of the same type with its own dictionary (the values themselves are shared).</summary>
        public virtual object Clone()
        {
            var copy = (ParamDictionaryBase)MemberwiseClone();
            copy.m_Dictionary = new Hashtable(m_Dictionary);
            return copy;
        }
    }
}
