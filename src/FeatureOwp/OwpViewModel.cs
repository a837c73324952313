/*
 * Keeps an OwpViewModelData live for editing by listening to each of its eight password and verify
 * parameters; every change re-runs validation and then raises a property notification named after
 * that parameter's key. The _subscribed flag makes subscribing and unsubscribing idempotent. Copy
 * detaches the handlers around the base copy, so the copied state is announced as a whole
 * view-model change. The enabled flag changes only through the FeatureEnabled setter, which also
 * validates.
 */
using System;
using FeatureGenerics.ViewModel;

namespace FeatureOwp
{
    public sealed class OwpViewModel : OwpViewModelData
    {
        #region Fields

        /// <summary>
        /// True while the eight handlers are attached; it stops a handler being added twice or
        /// removed when it was never added.
        /// </summary>
        private bool _subscribed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The base constructor has already built and emptied the parameters, so subscribing last
        /// means those initial values raise no notifications here.
        /// </summary>
        public OwpViewModel(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null) : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            SubscribeEvents();
        }

        #endregion Constructors

        #region Properties

        public override bool FeatureEnabled
        {
            get { return _enabled; }
            set
            {
                // Ignored when HasEnabled is false or the value is unchanged, so setting true
                // twice raises FeatureEnabledChanged and validates only once.
                if (HasEnabled && value != _enabled)
                {
                    _enabled = value;
                    InvokeFeatureEnabledChanged();
                    Validate();
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handlers are detached while the base copy runs, so any parameter changes it makes do not
        /// each validate and notify. After resubscribing, InvokeViewModelChanged runs here even
        /// though OwpViewModelData.Copy has already called it.
        /// </summary>
        public override void Copy(FeatureViewModel model)
        {
            UnsubscribeEvents();
            base.Copy(model);
            SubscribeEvents();
            InvokeViewModelChanged(false);
        }

        /// <summary>
        /// Each parameter is looked up by key in the current Parameters dictionary, so this and
        /// UnsubscribeEvents must see the same parameter objects for a detach to undo an attach.
        /// </summary>
        public override void SubscribeEvents()
        {
            if (!_subscribed)
            {
                Parameters[ParameterKeys.Password0Key].ParameterChanged += PropagatePassword0Changed;
                Parameters[ParameterKeys.Password1Key].ParameterChanged += PropagatePassword1Changed;
                Parameters[ParameterKeys.Password2Key].ParameterChanged += PropagatePassword2Changed;
                Parameters[ParameterKeys.Password3Key].ParameterChanged += PropagatePassword3Changed;
                Parameters[ParameterKeys.Verify0Key].ParameterChanged += PropagateVerify0Changed;
                Parameters[ParameterKeys.Verify1Key].ParameterChanged += PropagateVerify1Changed;
                Parameters[ParameterKeys.Verify2Key].ParameterChanged += PropagateVerify2Changed;
                Parameters[ParameterKeys.Verify3Key].ParameterChanged += PropagateVerify3Changed;
                _subscribed = true;
            }
        }

        public override void UnsubscribeEvents()
        {
            if (_subscribed)
            {
                Parameters[ParameterKeys.Password0Key].ParameterChanged -= PropagatePassword0Changed;
                Parameters[ParameterKeys.Password1Key].ParameterChanged -= PropagatePassword1Changed;
                Parameters[ParameterKeys.Password2Key].ParameterChanged -= PropagatePassword2Changed;
                Parameters[ParameterKeys.Password3Key].ParameterChanged -= PropagatePassword3Changed;
                Parameters[ParameterKeys.Verify0Key].ParameterChanged -= PropagateVerify0Changed;
                Parameters[ParameterKeys.Verify1Key].ParameterChanged -= PropagateVerify1Changed;
                Parameters[ParameterKeys.Verify2Key].ParameterChanged -= PropagateVerify2Changed;
                Parameters[ParameterKeys.Verify3Key].ParameterChanged -= PropagateVerify3Changed;
                _subscribed = false;
            }
        }

        /// <summary>
        /// Validate runs before the notification, so listeners reacting to Password0 see the
        /// validation state of the new value; the other seven handlers keep the same order for
        /// their own key.
        /// </summary>
        private void PropagatePassword0Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Password0Key);
        }

        private void PropagatePassword1Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Password1Key);
        }

        private void PropagatePassword2Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Password2Key);
        }

        private void PropagatePassword3Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Password3Key);
        }

        private void PropagateVerify0Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Verify0Key);
        }

        private void PropagateVerify1Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Verify1Key);
        }

        private void PropagateVerify2Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Verify2Key);
        }

        private void PropagateVerify3Changed(object sender, EventArgs eventArgs)
        {
            Validate();
            InvokePropertyChanged(ParameterKeys.Verify3Key);
        }

        #endregion Methods
    }
}
