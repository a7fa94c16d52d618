namespace aldetor.util {
    /// <summary>
    /// Shaped like the common easing signature: time, start value, change and duration.
    /// </summary>
    public delegate double EasingDoubleEquationDelegate(
        double _t, double _b, double _c, double _d);

    public delegate float EasingEquationDelegate(
        float _t, float _b, float _c, float _d);

}
