/// <summary>
/// Which colour of a material ChangeColor reads or writes: the main colour, or the rim or specular
/// shader colour.
/// </summary>
public enum Col
{
    Main,
    Rim,
    Spec,
}
