/*
 * Pulls a particle system's live particles toward a tournament UI target and shows a "+score"
 * label. After an optional MoveDelayTime, each update calls Move. Move searches for a destination
 * transform until one is found, then steps every particle toward it at MoveSpeed units per second.
 * The target is the player's ranking avatar when the ranking layout is open, or the ranking tab
 * when it is closed or missing. It falls back to a tournament label when the widget is not shown
 * or no ranking row matches.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System.Collections.Generic;
using UnityEngine;

public class TrophyParticles : Node
{
    public tk2dTextMesh LabelScore;

    public float MoveSpeed;
    public float MoveDelayTime;
    /// <summary>
    /// Accumulates only while MoveDelayTime is positive and is never reset, so once it passes the
    /// delay the particles move every frame.
    /// </summary>
    private float timer;
    /// <summary>
    /// Cached once found; while it is null, Move searches again each frame instead of moving
    /// particles.
    /// </summary>
    private Transform destinationObj;

    private ParticleSystem myParticles;

    protected override void OnAwake()
    {
        base.OnAwake();
        GameController.RegisterUpdateCallback(this, false, false);
        myParticles = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Returns null when there is no current scene or no visible match. Otherwise it returns the
    /// first transform with that name that IsVisible.
    /// </summary>
    public Transform FindFirstVisible(string name)
    {
        List<Transform> list = null;
        if (CurrentScene != null)
        {
            list = GetAllChildrenWidgetRecursive<Transform>(CurrentScene.GetGameObjectSafe(), true, name);
        }
        return (list != null) ? list.Find(t => t.IsVisible()) : null;
    }

    protected void Move()
    {
        if (destinationObj != null)
        {
            // The buffer is sized to the current count, so every live particle is copied out,
            // moved and written back. For example, MoveSpeed 5 at 0.02 s per frame moves each
            // particle at most 0.1 units closer.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[myParticles.particleCount];
            myParticles.GetParticles(particles);
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].position = Vector3.MoveTowards(particles[i].position, destinationObj.position, MoveSpeed * Time.deltaTime);
            }
            myParticles.SetParticles(particles, myParticles.particleCount);
        }
        else
        {
            SearchForDestination();
        }
    }

    private void SearchForDestination()
    {
        if (BingoTournamentWidget.shown)
        {
            GameObject rankingLayout = GetGameObject("RankingLayout");
            if (rankingLayout != null)
            {
                if (rankingLayout.gameObject.activeSelf)
                {
                    var gameScene = PersistentSingleton<GameController>.Instance.CurrentScene as BingoGameScene;
                    if (gameScene != null && gameScene.TournamentsWidget != null && gameScene.TournamentsWidget.RankingWidgets != null)
                    {
                        for (int i = 0; i < gameScene.TournamentsWidget.RankingWidgets.Count; i++)
                        {
                            // The avatar of the ranking row whose PlayerId matches the local
                            // player becomes the target.
                            if (gameScene.TournamentsWidget.RankingWidgets[i].PlayerId == gameClient.GetPlayerTalsavikId())
                            {
                                destinationObj = gameScene.TournamentsWidget.RankingWidgets[i].GetChildTransform("Avatar");
                                return;
                            }
                        }
                    }
                }
                else
                {
                    GameObject tabRanking = GetGameObject("TabRanking");
                    if (tabRanking != null)
                    {
                        destinationObj = tabRanking.transform;
                    }
                    return;
                }
            }
            else
            {
                GameObject tabRanking = GetGameObject("TabRanking");
                if (tabRanking != null)
                {
                    destinationObj = tabRanking.transform;
                }
                return;
            }
        }
        GameObject tournamentLabel = GetGameObject("LabeTournament");
        if (tournamentLabel != null)
        {
            destinationObj = tournamentLabel.transform;
        }
        
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (myParticles != null)
        {
            if (MoveDelayTime > 0)
            {
                timer += Time.deltaTime;
                if (timer >= MoveDelayTime)
                {
                    Move();
                }
            }
            else
            {
                Move();
            }
        }
    }

    public void Init(long score)
    {
        LabelScore.text = string.Format("+{0}", score.ToStringLocale());
    }
}
