namespace zennoren
{
    /// <summary>
    /// Class of a substance's sensitivity to ignition of a cloud explosion: 1 is the most
    /// sensitive, 4 the least (stored as its number in SensitivityClass).
    /// </summary>
    public enum EDustSensitivityClass
    {
        ST1 = 1,
        ST2 = 2,
        ST3 = 3,
        ST4 = 4
    }
}
