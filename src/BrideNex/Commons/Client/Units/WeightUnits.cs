/*
 * Kilograms to tonnes, rounded: 2500 kg at 1 decimal gives 2.5.
 */
namespace BrideNex.Commons.Client.Units;

public static class WeightUnits
{
    public static double KgToTonne(double kg, int decimals) => Math.Round(kg / 1000, decimals);
}
