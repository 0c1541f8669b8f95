namespace LanroRen.Helpers
{
    class DateiHelfer
    {
    }
}
