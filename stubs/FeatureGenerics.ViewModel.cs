// Stand-in for the host's FeatureGenerics.ViewModel: parameters that raise their change event, and
// a view model base that validates through its delegate, copies and compares.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FeatureGenerics.Validator;

namespace FeatureGenerics.ViewModel
{
    public enum ParameterStatus
    {
        Valid,
        InvalidValue
    }

    public abstract class Parameter
    {
        protected Parameter(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public ParameterStatus Status { get; set; }

        public string StatusMessage { get; set; }

        public event EventHandler ParameterChanged;

        /// <summary>
        /// The value without its type, for copying and comparing models.
        /// </summary>
        internal abstract object UntypedValue { get; set; }

        protected void InvokeParameterChanged()
        {
            ParameterChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Parameter<T> : Parameter
    {
        private T _value;

        public Parameter(string key, T value) : base(key)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                InvokeParameterChanged();
            }
        }

        internal override object UntypedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public abstract class FeatureViewModel : INotifyPropertyChanged
    {
        protected bool _enabled;

        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
            FeatureIdExtension = featureIdExtension;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler FeatureEnabledChanged;

        /// <summary>
        /// Raised when the model changed as a whole; the flag is passed on as it is given.
        /// </summary>
        public event EventHandler<bool> ViewModelChanged;

        public string FeatureId { get; }

        public string ReadableName { get; }

        public int FeatureVersion { get; }

        public int? FeatureIdExtension { get; }

        public virtual bool FeatureEnabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Whether the feature has an enabled switch; true unless the host says otherwise.
        /// </summary>
        public bool HasEnabled { get; set; } = true;

        public Dictionary<string, Parameter> Parameters { get; protected set; }

        public ValidateModel ValidateModelDelegate { get; set; }

        public bool IsValid
        {
            get { return Parameters.Values.All(p => p.Status == ParameterStatus.Valid); }
        }

        public void Validate()
        {
            ValidateModelDelegate?.Invoke(this);
        }

        public virtual void SubscribeEvents()
        {
        }

        public virtual void UnsubscribeEvents()
        {
        }

        /// <summary>
        /// Takes the enabled flag and the value of each parameter that both models have.
        /// </summary>
        public virtual void Copy(FeatureViewModel model)
        {
            _enabled = model.FeatureEnabled;
            foreach (var parameter in model.Parameters)
            {
                if (Parameters.TryGetValue(parameter.Key, out var own))
                {
                    own.UntypedValue = parameter.Value.UntypedValue;
                }
            }
        }

        public abstract object Clone();

        public virtual bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            return EqualsWithParams(other, compareEnable, compareConfiguration);
        }

        public virtual bool ExtendedEquals(FeatureViewModel other)
        {
            return true;
        }

        public virtual void InitializeParameterDictionary()
        {
        }

        protected bool EqualsWithParams(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            if (compareEnable && FeatureEnabled != other.FeatureEnabled)
            {
                return false;
            }
            if (compareConfiguration && Parameters.Any(p => !other.Parameters.TryGetValue(p.Key, out var o)
                || !Equals(p.Value.UntypedValue, o.UntypedValue)))
            {
                return false;
            }
            return ExtendedEquals(other);
        }

        protected void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void InvokeFeatureEnabledChanged()
        {
            FeatureEnabledChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void InvokeViewModelChanged(bool changed)
        {
            ViewModelChanged?.Invoke(this, changed);
        }
    }
}
