using UnityEngine;

/// <summary>
/// Puzzle de las salas móviles de la fortaleza submarina: los puntos a los que se mueven sus salas (MovingRoom hijas),
/// la cuenta de movimientos y la arena que lanza una oleada cada EnemiesMovements movimientos.
/// </summary>
public class UnderSeaPuzzle : MonoBehaviour
{
    [SerializeField] private Transform[] movingPoints;
    [SerializeField] private int enemiesMovements;
    [SerializeField] private ArenaSystem arenaSystem;

    public Transform[] MovingPoints => movingPoints;
    public int MovementsCount { get; set; }
    public int EnemiesMovements => enemiesMovements;
    public ArenaSystem ArenaSystem => arenaSystem;
}
