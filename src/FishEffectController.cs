/*
 * Captures a particle system's live particles after a third of the duration, then on each frame
 * moves them in a straight line from those captured positions toward a fixed target, and calls
 * FinishCallback once the elapsed time passes the duration. Start launches the Play coroutine.
 * Update does nothing until Play has filled the shared particle and start-position arrays.
 */
using DG.Tweening;
using Snow.Main;
using Snow.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FishEffectController : MonoBehaviour {

    public delegate void OnFinish();

    private ParticleSystem particle;
    private ParticleSystem.Particle[] particles;
    private Vector3[] particleStartPosition;

    private float animTime;

    public OnFinish FinishCallback;

    private bool finished;
    [Range(0.5f, 5.0f), SerializeField] float duration = 1.0f;
    [SerializeField] Vector3 targetPosition = new Vector3(3.0f, 3.0f, 0.0f);

    void Start() {
        this.particle = GetComponent<ParticleSystem>();
        StartCoroutine(Play());
    }

    private IEnumerator Play() {
        yield return new WaitForSeconds(this.duration / 3);
        this.particles = new ParticleSystem.Particle[this.particle.particleCount];
        this.particleStartPosition = new Vector3[this.particle.particleCount];
        this.particle.GetParticles(this.particles);
        for (int i = 0; i < this.particle.particleCount; i++) {
            this.particleStartPosition[i] = this.particles[i].position;
        }
    }

    // Update is called once per frame
    void Update() {
        // Update returns here until Play has captured the particles, so animTime starts counting
        // from the capture rather than from Start.
        if (this.particles == null) return;
        this.particle.GetParticles(particles);

        animTime += Time.deltaTime;

        // 終了判定
        if (animTime > this.duration && !this.finished) {
            // The flag is set before the callback runs so the callback fires only once; after
            // that, later frames keep writing the particles at the target.
            this.finished = true;
            if (FinishCallback != null) {
                FinishCallback();
            }
            return;
        }

        // Lerp clamps t to the range 0..1. With duration 1, t = 0.25 / 0.5 = 0.5 puts the
        // particles halfway; they reach targetPosition after 0.5 s of animTime and stay there.
        float t = animTime / (this.duration / 2);
        for (int i = 0; i < this.particle.particleCount; i++) {
            ParticleSystem.Particle m_particle = particles[i];
            m_particle.position = Vector3.Lerp(this.particleStartPosition[i], this.targetPosition, t);
            particles[i] = m_particle;
        }
        this.particle.SetParticles(this.particles, this.particle.particleCount);
    }
}
