namespace JalmeTix.Imaging.LMAlgorithm
{
    /// <summary>
    /// Function that the Levenberg-Marquardt Algorithm fits to data: its value and its partial
    /// derivatives with respect to the parameters.
    /// </summary>
    public interface ILMFunction
    {
        double GetY(double x, double[] a);

        double GetPartialDerivative(double x, double[] a, int parameterIndex);
    }
}
