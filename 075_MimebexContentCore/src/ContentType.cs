/*
 * Lists eight content kinds with explicit integer values from zero to seven.
 */
namespace Mimebex.Content.Core;

public enum ContentType
{
    Hub = 0,
    Function = 1,
    Blueprint = 2,
    Skill = 3,
    TheoryDoc = 4,
    HelpDoc = 5,
    Lambda = 6,
    Workbook = 7,
}
