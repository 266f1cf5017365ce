using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses what the computer does next on its turn.
/// </summary>
public class AIEvaluator
{
    /// <summary>
    /// One action of one computer unit.
    /// </summary>
    public class AIAction
    {
        public enum AIActionType
        {
            Attack,
            Move
        };

        public Unit unit;
        public AIActionType action;
        public Unit targetAttack;
        public Pathfinder.PathfinderNode targetMove;
    }

    /// <summary>
    /// Among the computer's units with action points, those not used yet this turn first, and only
    /// those within distanceBeforeEnemyAlerted tiles of a player unit: an attack on a player unit
    /// in reach (the previous target first, else the weakest), else a move to the reachable tile
    /// nearest a player unit. Null when no unit can act.
    /// </summary>
    public AIAction DetermineNextAction(BattleManager manager)
    {
        List<Unit> players = manager.sceneQueryHelper.UnitsWithPrefix("Unit");
        List<Unit> candidates = new List<Unit>();
        foreach (bool used in new bool[] { false, true })
        {
            foreach (Unit unit in manager.sceneQueryHelper.UnitsWithPrefix("Enemy"))
            {
                if (unit.actionPoints > 0 && unit.aiWasUsedPreviously == used)
                {
                    candidates.Add(unit);
                }
            }
        }

        foreach (Unit unit in candidates)
        {
            if (DistanceToNearest(unit.transform.position, players) > manager.distanceBeforeEnemyAlerted)
            {
                continue;
            }

            Unit target = AttackTarget(unit, players, manager);
            if (target != null)
            {
                AIAction attack = new AIAction();
                attack.unit = unit;
                attack.action = AIAction.AIActionType.Attack;
                attack.targetAttack = target;
                return attack;
            }

            Pathfinder.PathfinderNode destination = MoveTarget(unit, players, manager);
            if (destination != null)
            {
                AIAction move = new AIAction();
                move.unit = unit;
                move.action = AIAction.AIActionType.Move;
                move.targetMove = destination;
                return move;
            }
        }
        return null;
    }

    Unit AttackTarget(Unit unit, List<Unit> players, BattleManager manager)
    {
        AttackEvaluator eval = new AttackEvaluator();
        Unit weakest = null;
        foreach (Unit player in players)
        {
            if (!eval.CanAttackPosition(unit.attackInfo, unit.transform.position, player.transform.position, manager, true))
            {
                continue;
            }
            if (player == unit.previousTarget)
            {
                return player;
            }
            if (weakest == null || player.health < weakest.health)
            {
                weakest = player;
            }
        }
        return weakest;
    }

    Pathfinder.PathfinderNode MoveTarget(Unit unit, List<Unit> players, BattleManager manager)
    {
        Pathfinder pathfinder = new Pathfinder();
        List<Pathfinder.PathfinderNode> spaces = pathfinder.FindAllMoveableSpaces(unit.transform.position, manager,
                manager.ModifiedSpeedForUnit(unit), unit.SideCode());

        Pathfinder.PathfinderNode best = null;
        int bestDistance = int.MaxValue;
        foreach (Pathfinder.PathfinderNode node in spaces)
        {
            int distance = DistanceToNearest(node.position, players);
            if (distance < bestDistance)
            {
                best = node;
                bestDistance = distance;
            }
        }
        return best;
    }

    int DistanceToNearest(Vector3 position, List<Unit> units)
    {
        int nearest = int.MaxValue;
        foreach (Unit unit in units)
        {
            nearest = Mathf.Min(nearest, TileHelper.TileDistanceUsingStraightLines(position, unit.transform.position));
        }
        return nearest;
    }
}
