namespace ObroVik
{
    /// <summary>
    /// The game's sound effects; each has an entry in the sounds data.
    /// </summary>
    public enum SoundId
    {
        hit_perfect,
        platform_break,
        hit_sides,
        score_line,
        ui_button,
        combo_on
    }
}
