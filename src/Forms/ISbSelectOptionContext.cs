namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// What a select cascades to its SbSelectOption children so they can register themselves.
/// </summary>
internal interface ISbSelectOptionContext<TValue>
{
    void RegisterOption(SbSelectOptionInfo<TValue> option);
}
