// Stand-in for the Enigma Protector licence API (Enigma_IDE64, native enigma_ide64.dll). It always
// refuses: the program is never reported as licensed and no days are left, whatever is installed,
// configured or passed at start. The licence check in ReportCreateInstrument therefore stays in
// force (report creation is refused), and the About dialog shows 0 days.
public static class Enigma_IDE64
{
    public static bool EP_CheckupIsEnigmaOk() => false;

    public static int EP_RegKeyDaysLeft() => 0;

    public static int EP_TrialDaysLeft() => 0;
}
