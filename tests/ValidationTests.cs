/*
 * Exercises OWP password validation. Each of the four password parts and its verify part must be a
 * byte value and must match. The four parts together must not all equal certain reserved values,
 * and each rule has its own status message. Further tests cover skipping validation for newer
 * versions with nothing selected, and refusing null or foreign models. They also check that one
 * parameter change revalidates once and notifies with its key, even after Copy.
 */
using System;
using System.Collections.Generic;
using FeatureGenerics.ViewModel;
using FeatureOwp;
using Xunit;

public class ValidationTests
{
    /// <summary>
    /// Builds a version 1 model with the feature enabled and fills the four password and verify
    /// parts in order; both arrays need four entries.
    /// </summary>
    static OwpViewModel Enabled(string[] password, string[] verify)
    {
        var model = (OwpViewModel)new FeatureOwp.FeatureOwp().GetViewModel(1);
        model.FeatureEnabled = true;
        (model.Password0.Value, model.Password1.Value, model.Password2.Value, model.Password3.Value) = (password[0], password[1], password[2], password[3]);
        (model.Verify0.Value, model.Verify1.Value, model.Verify2.Value, model.Verify3.Value) = (verify[0], verify[1], verify[2], verify[3]);
        return model;
    }

    [Fact]
    public void MatchingPartsPass()
    {
        Assert.True(Enabled(new[] { "12", "0", "7", "15" }, new[] { "12", "0", "7", "15" }).IsValid);
    }

    [Fact]
    public void EmptyDifferentAndOutOfRangePartsAreInvalid()
    {
        var empty = Enabled(new[] { "1", "", "3", "4" }, new[] { "1", "", "3", "4" });
        Assert.Equal(ParameterStatus.InvalidValue, empty.Password1.Status);
        Assert.Equal(ParameterStatus.InvalidValue, empty.Verify1.Status);
        // An empty part fails only in its own slot; the neighbouring parts stay valid.
        Assert.Equal(ParameterStatus.Valid, empty.Password0.Status);

        var differs = Enabled(new[] { "1", "2", "3", "4" }, new[] { "1", "2", "5", "4" });
        // A mismatch marks both the password part and its verify part, with LocalizedText5 on the
        // verify side.
        Assert.Equal((ParameterStatus.InvalidValue, ParameterStatus.InvalidValue), (differs.Password2.Status, differs.Verify2.Status));
        Assert.Equal(Strings.LocalizedText5, differs.Verify2.StatusMessage);
        Assert.False(differs.IsValid);

        // One above fa(16) is out of range for that slot alone and reports LocalizedText6.
        var above = Enabled(new[] { "1", "2", "3", (ConstantTable.fa(16) + 1).ToString() }, new[] { "1", "2", "3", (ConstantTable.fa(16) + 1).ToString() });
        Assert.Equal((ParameterStatus.InvalidValue, Strings.LocalizedText6), (above.Password3.Status, above.Password3.StatusMessage));
        Assert.Equal((ParameterStatus.InvalidValue, Strings.LocalizedText6), (above.Verify3.Status, above.Verify3.StatusMessage));
        Assert.Equal(ParameterStatus.Valid, above.Password2.Status);

        // Non-numeric text, a number beyond int range and a negative number all get
        // LocalizedText6, while the fourth part, 4, passes.
        var notBytes = Enabled(new[] { "abc", "99999999999", "-1", "4" }, new[] { "abc", "99999999999", "-1", "4" });
        Assert.All(new[] { notBytes.Password0, notBytes.Password1, notBytes.Password2, notBytes.Verify0, notBytes.Verify1, notBytes.Verify2 },
            p => Assert.Equal((ParameterStatus.InvalidValue, Strings.LocalizedText6), (p.Status, p.StatusMessage)));
        Assert.Equal(ParameterStatus.Valid, notBytes.Password3.Status);
    }

    [Fact]
    public void AllPartsEqualToAReservedValueAreInvalidWithTheirMessage()
    {
        var ten = ConstantTable.fa(10).ToString();
        var tens = Enabled(new[] { ten, ten, ten, ten }, new[] { ten, ten, ten, ten });
        // When all four parts equal the same reserved value, every parameter, password and verify
        // alike, fails with that value's own message.
        Assert.All(tens.Parameters.Values, p => Assert.Equal((ParameterStatus.InvalidValue, Strings.LocalizedText1), (p.Status, p.StatusMessage)));

        var sixteen = ConstantTable.fa(16).ToString();
        var sixteens = Enabled(new[] { sixteen, sixteen, sixteen, sixteen }, new[] { sixteen, sixteen, sixteen, sixteen });
        Assert.All(sixteens.Parameters.Values, p => Assert.Equal((ParameterStatus.InvalidValue, Strings.LocalizedText2), (p.Status, p.StatusMessage)));
    }

    [Fact]
    public void NewerVersionWithNothingSelectedStaysValid()
    {
        // With a version past fa(8) and no feature selected, the incomplete password is not held
        // against the model; selecting AloMin brings it under validation again.
        var host = new Host("OwpFeature_v7.txt", ConstantTable.fa(8) + 1, "Owp", "AloMin");
        host.Model.FeatureEnabled = true;
        host.Model.Password0.Value = "1";
        Assert.True(host.Model.IsValid);

        host.Model.SetEnabledFeatures(new List<string> { "AloMin" });
        Assert.False(host.Model.IsValid);
    }

    [Fact]
    public void NullOrForeignModelThrows()
    {
        var validate = new FeatureOwp.FeatureOwp().GetViewModel(1).ValidateModelDelegate;

        // Both null and a model of another class are refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => validate(null));
        Assert.Throws<ArgumentException>(() => validate(new ForeignModel()));
    }

    [Fact]
    public void ChangedParameterNotifiesWithItsKeyAndRevalidatesOnceAlsoAfterCopy()
    {
        var model = (OwpViewModel)new FeatureOwp.FeatureOwp().GetViewModel(1);
        var validate = model.ValidateModelDelegate;
        var validations = 0;
        // Wrapping the delegate counts its calls while keeping the original checks.
        model.ValidateModelDelegate = m => { validations++; validate(m); };
        var names = new List<string>();
        model.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
        model.FeatureEnabled = true;
        // The counter is reset so that only the change under test is counted.
        validations = 0;

        model.Password2.Value = "5";
        Assert.Equal(1, validations);
        Assert.Equal(new[] { "Password2" }, names);
        Assert.Equal(ParameterStatus.InvalidValue, model.Password2.Status);

        // Copy takes values from another model; the rest checks that notifications and validation
        // still fire afterwards.
        model.Copy(Enabled(new[] { "1", "2", "3", "4" }, new[] { "1", "2", "3", "4" }));
        validations = 0;
        names.Clear();
        model.Verify3.Value = "9";
        Assert.Equal(1, validations);
        Assert.Equal(new[] { "Verify3" }, names);
        Assert.Equal(ParameterStatus.InvalidValue, model.Verify3.Status);
    }

    /// <summary>
    /// A minimal FeatureViewModel subclass for another feature, used only to give the validator a
    /// model it must reject.
    /// </summary>
    class ForeignModel : FeatureViewModel
    {
        public ForeignModel() : base("Other", "Other", 1, null)
        {
        }

        public override object Clone() => new ForeignModel();
    }
}
