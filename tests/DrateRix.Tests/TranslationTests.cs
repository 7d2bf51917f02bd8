using System.Globalization;
using DrateRix.Resources;

// The app, its AppResources culture and the phone are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrateRix.Tests;

public class TranslationTests
{
    // Job 23: the cultures App picks for the four languages give their own texts, through
    // TranslateExtension (the switch captions) and the generated AppResources properties.
    [Theory]
    [InlineData("en-GB", "Yes", "Policy")]
    [InlineData("es-ES", "Sí", "Póliza")]
    [InlineData("ca-ES", "Sí", "Pòlissa")]
    [InlineData("pt-PT", "Sim", "Apólice")]
    public void EachLanguageGivesItsTexts(string culture, string yes, string policy)
    {
        AppResources.Culture = new CultureInfo(culture);

        Assert.Equal(yes, new TranslateExtension { Text = "Yes" }.ProvideValue(null));
        Assert.Equal(policy, AppResources.Policy);
    }
}
