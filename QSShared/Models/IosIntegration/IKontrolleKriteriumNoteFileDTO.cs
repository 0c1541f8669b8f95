/*
 * Carries one File string; it has no id and does not inherit IModel.
 */
namespace QSShared.Models.IosIntegration
{
    public interface IKontrolleKriteriumNoteFileDTO
    {
        string File { get; set; }
    }
}
