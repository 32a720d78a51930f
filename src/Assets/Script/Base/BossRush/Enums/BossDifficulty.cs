// Enum que define em qual a dificuldade em que o jogador está,
// com isso podemos controlar quero quantos power-ups vão aparecer na tela
public enum BossDifficulty
{
    /// <summary>
    /// The values are 0 to 3 in declaration order. Unity stores enum fields as numbers, so add new
    /// members after Mythic.
    /// </summary>
    Easy,
    Normal,
    Hard,
    Mythic
}
