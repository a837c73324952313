using System;
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using FeatureOwp;

/// <summary>
/// This class holds static methods for validating one or more parameters in the OWP view model.
/// </summary>
internal static class FeatureViewModelValidator
{
    /// <summary>
    /// Validate view model data.
    /// </summary>
    /// <param name="viewModel">View model to validate.</param>
    /// <exception cref="ArgumentException">Thrown if view model is null or not expected type.</exception>
    internal static void Validate(FeatureViewModel viewModel)
    {
        // Null is reported as ArgumentException rather than ArgumentNullException, so callers
        // catching only ArgumentException still see it.
        if (viewModel == null)
        {
            throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
        }

        // Any other FeatureViewModel subtype is rejected; the message names the expected type.
        OwpViewModelData owpViewModelData = viewModel as OwpViewModelData;

        if (owpViewModelData == null)
        {
            throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, nameof(OwpViewModelData)));
        }

        // Reset all parameters to valid.
        owpViewModelData.Password0.Status = ParameterStatus.Valid;
        // Statuses are reset before every run so a field fixed since the last check no longer
        // shows as invalid; StatusMessage is not reset here.
        owpViewModelData.Password1.Status = ParameterStatus.Valid;
        owpViewModelData.Password2.Status = ParameterStatus.Valid;
        owpViewModelData.Password3.Status = ParameterStatus.Valid;
        owpViewModelData.Verify0.Status = ParameterStatus.Valid;
        owpViewModelData.Verify1.Status = ParameterStatus.Valid;
        owpViewModelData.Verify2.Status = ParameterStatus.Valid;
        owpViewModelData.Verify3.Status = ParameterStatus.Valid;

        // Newer feature versions gate on any selected entry in Features, older ones on the single
        // FeatureEnabled flag; with nothing active every field stays Valid.
        if (owpViewModelData.FeatureVersion > ConstantTable.fa(8))
        {
            if (!owpViewModelData.Features.Any(x => x.Selected))
            {
                return;
            }
        }
        else if (!owpViewModelData.FeatureEnabled)
        {
            return;
        }

        // Check that no password or verification is empty.
        ValidateOwpEnableCodeNotEmpty(owpViewModelData);

        // Check that the password and passwords verification match.
        ValidatePasswordAndVerification(owpViewModelData);

        // Check the range of the passwords.
        ValidateOwpEnableCodeRange(owpViewModelData);

        // Check the range of the verifications.
        ValidateOwpVerifyCodeRange(owpViewModelData);

        // Check Password/Verify parameters
        ValidatePasswordVerifyParameters(owpViewModelData);
    }

    /// <summary>
    /// Checks if the code matches the right combination of options.
    /// </summary>
    /// <param name="concreteViewModel">View model data.</param>
    /// <returns>Whether the driver code valid.</returns>
    private static bool IsValidDriverEnableCode(OwpViewModelData concreteViewModel)
    {
        // Below or at the version threshold the result depends only on ConstantTable.fa(7),
        // matching the FeatureEnabled gate used for older versions in Validate.
        if (concreteViewModel.FeatureVersion <= ConstantTable.fa(8))
        {
            return ConstantTable.fa(7) != 0;
        }

        if (concreteViewModel.EnabledIsRead)
        {
            if (concreteViewModel.IsEnabledInDriver)
            {
                return ConstantTable.fa(7) != 0;
            }

            if (concreteViewModel.Features.Any(x => x.Selected))
            {
                return ConstantTable.fa(7) != 0;
            }
        }

        return ConstantTable.fa(7) != 0;
    }

    /// <summary>
    /// Checks if all parameters are of the given value or there are no parameters.
    /// </summary>
    /// <param name="value">Value to check against.</param>
    /// <param name="concreteViewModel">View model data.</param>
    /// <returns>True or false based on if all parameters are the same value.</returns>
    private static bool IsValueSetInAllParameters(int value, OwpViewModelData concreteViewModel)
    {
        // The list always has four entries, so All never sees an empty sequence; an empty or null
        // entry counts as a match only when ConstantTable.fa(10) is non-zero.
        List<string> passwordList = new List<string>()
        {
            concreteViewModel.Password0.Value,
            concreteViewModel.Password1.Value,
            concreteViewModel.Password2.Value,
            concreteViewModel.Password3.Value
        };

        // An entry that is no Int32, such as "abc" or "99999999999", does not match.
        return passwordList.All(x => string.IsNullOrEmpty(x) ? ConstantTable.fa(10) != 0 : int.TryParse(x, out var number) && number == value);
    }

    /// <summary>
    /// Checks if all verify parameters are of the given value or there are no parameters.
    /// </summary>
    /// <param name="value">Value to check against.</param>
    /// <param name="concreteViewModel">View model data.</param>
    /// <returns>True or false based on if all parameters are the same value.</returns>
    private static bool IsValueSetInAllVerifyParameters(int value, OwpViewModelData concreteViewModel)
    {
        // The same four-slot rule applies to the verification fields, so empty entries follow
        // ConstantTable.fa(10) exactly as the passwords do.
        List<string> verifyList = new List<string>()
        {
            concreteViewModel.Verify0.Value,
            concreteViewModel.Verify1.Value,
            concreteViewModel.Verify2.Value,
            concreteViewModel.Verify3.Value
        };

        return verifyList.All(x => string.IsNullOrEmpty(x) ? ConstantTable.fa(10) != 0 : int.TryParse(x, out var number) && number == value);
    }

    /// <summary>
    /// Marks every empty password and verification as invalid when the driver code is valid.
    /// </summary>
    /// <param name="model">View model data.</param>
    private static void ValidateOwpEnableCodeNotEmpty(OwpViewModelData model)
    {
        // When this returns false, empty fields are left Valid here, though a mismatch with a
        // non-empty partner is still flagged later.
        if (!IsValidDriverEnableCode(model))
        {
            return;
        }

        if (string.IsNullOrEmpty(model.Password0.Value))
        {
            model.Password0.Status = ParameterStatus.InvalidValue;
        }

        if (string.IsNullOrEmpty(model.Password1.Value))
        {
            model.Password1.Status = ParameterStatus.InvalidValue;
        }

        if (string.IsNullOrEmpty(model.Password2.Value))
        {
            model.Password2.Status = ParameterStatus.InvalidValue;
        }

        if (string.IsNullOrEmpty(model.Password3.Value))
        {
            model.Password3.Status = ParameterStatus.InvalidValue;
        }

        if (string.IsNullOrEmpty(model.Verify0.Value))
        {
            model.Verify0.Status = ParameterStatus.InvalidValue;
        }

        if (string.IsNullOrEmpty(model.Verify1.Value))
        {
            model.Verify1.Status = ParameterStatus.InvalidValue;
        }

        if (string.IsNullOrEmpty(model.Verify2.Value))
        {
            model.Verify2.Status = ParameterStatus.InvalidValue;
        }

        if (string.IsNullOrEmpty(model.Verify3.Value))
        {
            model.Verify3.Status = ParameterStatus.InvalidValue;
        }
    }

    /// <summary>
    /// Validates whether each password matches its verification.
    /// </summary>
    /// <param name="model">View model data.</param>
    private static void ValidatePasswordAndVerification(OwpViewModelData model)
    {
        // Comparison is ordinal string equality, so "01" and "1" count as a mismatch even though
        // both parse to the same number; null and empty also differ.
        if (model.Password0.Value != model.Verify0.Value)
        {
            model.Password0.Status = ParameterStatus.InvalidValue;
            model.Verify0.Status = ParameterStatus.InvalidValue;
            // Only the verification field receives the mismatch message; the password field is
            // marked invalid without a message of its own.
            model.Verify0.StatusMessage = Strings.LocalizedText5;
        }

        if (model.Password1.Value != model.Verify1.Value)
        {
            model.Verify1.Status = ParameterStatus.InvalidValue;
            model.Password1.Status = ParameterStatus.InvalidValue;
            model.Verify1.StatusMessage = Strings.LocalizedText5;
        }

        if (model.Password2.Value != model.Verify2.Value)
        {
            model.Password2.Status = ParameterStatus.InvalidValue;
            model.Verify2.Status = ParameterStatus.InvalidValue;
            model.Verify2.StatusMessage = Strings.LocalizedText5;
        }

        if (model.Password3.Value != model.Verify3.Value)
        {
            model.Password3.Status = ParameterStatus.InvalidValue;
            model.Verify3.Status = ParameterStatus.InvalidValue;
            model.Verify3.StatusMessage = Strings.LocalizedText5;
        }
    }

    /// <summary>
    /// Validates whether the password values are within a valid range.
    /// </summary>
    /// <param name="model">View model data.</param>
    private static void ValidateOwpEnableCodeRange(OwpViewModelData model)
    {
        // Empty fields are handled by the not-empty step. A part that is not a whole number of 0 or
        // more (text, a negative number, or one past the range of uint) is out of range too.
        if (!string.IsNullOrEmpty(model.Password0.Value) && (!uint.TryParse(model.Password0.Value, out var password0) || password0 > ConstantTable.fa(16)))
        {
            model.Password0.Status = ParameterStatus.InvalidValue;
            model.Password0.StatusMessage = Strings.LocalizedText6;
        }

        if (!string.IsNullOrEmpty(model.Password1.Value) && (!uint.TryParse(model.Password1.Value, out var password1) || password1 > ConstantTable.fa(16)))
        {
            model.Password1.Status = ParameterStatus.InvalidValue;
            model.Password1.StatusMessage = Strings.LocalizedText6;
        }

        if (!string.IsNullOrEmpty(model.Password2.Value) && (!uint.TryParse(model.Password2.Value, out var password2) || password2 > ConstantTable.fa(16)))
        {
            model.Password2.Status = ParameterStatus.InvalidValue;
            model.Password2.StatusMessage = Strings.LocalizedText6;
        }

        if (!string.IsNullOrEmpty(model.Password3.Value) && (!uint.TryParse(model.Password3.Value, out var password3) || password3 > ConstantTable.fa(16)))
        {
            model.Password3.Status = ParameterStatus.InvalidValue;
            model.Password3.StatusMessage = Strings.LocalizedText6;
        }
    }

    /// <summary>
    /// Validates whether the verification values are within a valid range.
    /// </summary>
    /// <param name="model">View model data.</param>
    private static void ValidateOwpVerifyCodeRange(OwpViewModelData model)
    {
        // Same upper bound as the passwords, so a verification over ConstantTable.fa(16) is
        // flagged even when it matches its password.
        if (!string.IsNullOrEmpty(model.Verify0.Value) && (!uint.TryParse(model.Verify0.Value, out var verify0) || verify0 > ConstantTable.fa(16)))
        {
            model.Verify0.Status = ParameterStatus.InvalidValue;
            model.Verify0.StatusMessage = Strings.LocalizedText6;
        }

        if (!string.IsNullOrEmpty(model.Verify1.Value) && (!uint.TryParse(model.Verify1.Value, out var verify1) || verify1 > ConstantTable.fa(16)))
        {
            model.Verify1.Status = ParameterStatus.InvalidValue;
            model.Verify1.StatusMessage = Strings.LocalizedText6;
        }

        if (!string.IsNullOrEmpty(model.Verify2.Value) && (!uint.TryParse(model.Verify2.Value, out var verify2) || verify2 > ConstantTable.fa(16)))
        {
            model.Verify2.Status = ParameterStatus.InvalidValue;
            model.Verify2.StatusMessage = Strings.LocalizedText6;
        }

        if (!string.IsNullOrEmpty(model.Verify3.Value) && (!uint.TryParse(model.Verify3.Value, out var verify3) || verify3 > ConstantTable.fa(16)))
        {
            model.Verify3.Status = ParameterStatus.InvalidValue;
            model.Verify3.StatusMessage = Strings.LocalizedText6;
        }
    }

    /// <summary>
    /// Validates OWP Password/Verify parameters.
    /// </summary>
    /// <param name="model">View model data.</param>
    private static void ValidatePasswordVerifyParameters(OwpViewModelData model)
    {
        // These checks run last so their messages overwrite the range and mismatch messages on the
        // same fields when every value hits the reserved value.
        if (IsValueSetInAllParameters(ConstantTable.fa(10), model))
        {
            model.Password0.Status = ParameterStatus.InvalidValue;
            model.Password1.Status = ParameterStatus.InvalidValue;
            model.Password2.Status = ParameterStatus.InvalidValue;
            model.Password3.Status = ParameterStatus.InvalidValue;
            model.Password0.StatusMessage = Strings.LocalizedText1;
            model.Password1.StatusMessage = Strings.LocalizedText1;
            model.Password2.StatusMessage = Strings.LocalizedText1;
            model.Password3.StatusMessage = Strings.LocalizedText1;
        }

        // A password set where every field equals the upper bound is flagged as a whole, with
        // LocalizedText2 replacing any message from the fa(10) check above.
        if (IsValueSetInAllParameters(ConstantTable.fa(16), model))
        {
            model.Password0.Status = ParameterStatus.InvalidValue;
            model.Password1.Status = ParameterStatus.InvalidValue;
            model.Password2.Status = ParameterStatus.InvalidValue;
            model.Password3.Status = ParameterStatus.InvalidValue;
            model.Password0.StatusMessage = Strings.LocalizedText2;
            model.Password1.StatusMessage = Strings.LocalizedText2;
            model.Password2.StatusMessage = Strings.LocalizedText2;
            model.Password3.StatusMessage = Strings.LocalizedText2;
        }

        // Verification fields are judged apart from the passwords, so one set can be flagged while
        // the other is not.
        if (IsValueSetInAllVerifyParameters(ConstantTable.fa(10), model))
        {
            model.Verify0.Status = ParameterStatus.InvalidValue;
            model.Verify1.Status = ParameterStatus.InvalidValue;
            model.Verify2.Status = ParameterStatus.InvalidValue;
            model.Verify3.Status = ParameterStatus.InvalidValue;
            model.Verify0.StatusMessage = Strings.LocalizedText1;
            model.Verify1.StatusMessage = Strings.LocalizedText1;
            model.Verify2.StatusMessage = Strings.LocalizedText1;
            model.Verify3.StatusMessage = Strings.LocalizedText1;
        }

        // Early return keeps the last block's shape; reaching the code below means all four
        // verification values equal ConstantTable.fa(16), or are empty when fa(10) is non-zero.
        if (!IsValueSetInAllVerifyParameters(ConstantTable.fa(16), model))
        {
            return;
        }

        model.Verify0.Status = ParameterStatus.InvalidValue;
        model.Verify1.Status = ParameterStatus.InvalidValue;
        model.Verify2.Status = ParameterStatus.InvalidValue;
        model.Verify3.Status = ParameterStatus.InvalidValue;
        model.Verify0.StatusMessage = Strings.LocalizedText2;
        model.Verify1.StatusMessage = Strings.LocalizedText2;
        model.Verify2.StatusMessage = Strings.LocalizedText2;
        model.Verify3.StatusMessage = Strings.LocalizedText2;
    }
}
