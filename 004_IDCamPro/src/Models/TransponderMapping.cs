/*
 * Pairs a transponder code with a bib; ToString gives "code->bib".
 */
namespace IDCamPro.Models;

public record TransponderMapping
{
    public string Code { get; set; }
    public string Bib { get; set; }

    public override string ToString()
    {
        return Code + "->" + Bib;
    }
}
