namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Direction in which a stepper lays out its steps.
/// </summary>
public enum SbStepperOrientation
{
    Horizontal,
    Vertical
}
