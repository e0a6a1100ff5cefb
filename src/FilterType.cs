// Filter of the challenge room list: recommended rooms, or the rooms of one star area.
public enum FilterType
{
    Recomanded,
    Star1,
    Star2,
    Star3,
}
