/*
 * Keeps one shared quality level and applies it to Unity's frame rate, global shader LOD, quality
 * level and, on large Android screens, the render resolution. setLevel maps the level to a preset
 * and pushes the engine settings only when the level differs from the last one applied. It then
 * calls OnPerformanceChangeCall unless this is the init call. restrictParticles reads the
 * IsPatricelRestrict flag that setLevel sets and uses it to cap an effect's particle systems.
 */
using UnityEngine;
using System;

public class GamePerformance
{
    private static GamePerformance m_instance;
    public const int LOW_LEVEL_PARTICLE_NUM = 4;
    public const int MAX_LEVEL = 10;
    public Action OnPerformanceChangeCall;
    private int m_Level;
    /// <summary>
    /// Starts at 0 so that the first setLevel call with a nonzero level pushes its settings.
    /// </summary>
    private int m_LastLevel;
    public bool IsUseSceneEffect = true;
    public bool IsPatricelRestrict = false;
    /// <summary>
    /// Only the init call captures this value. Before that its zero size fails the 600-pixel test
    /// below, so no resolution change happens.
    /// </summary>
    private Resolution m_defaultResolution;

    private GamePerformance()
    {
        this.m_Level = MAX_LEVEL;
        this.m_LastLevel = 0;
    }

    public static GamePerformance Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new GamePerformance();
            }
            return m_instance;
        }
    }

    public void reset()
    {
        this.setLevel(GamePerformance.MAX_LEVEL);
    }

    public void setLevel(int level, bool isinit = false)
    {
        Application.targetFrameRate = 30;
        this.m_Level = level;
        //初始化
        if (isinit)
        {
            m_defaultResolution =  Screen.currentResolution;
            //默认如果掉帧则为低性能
            if (PlayerPrefs.GetInt("performancekey") == 1)
                this.m_Level = 1;
        }

        float resolutionScale = 1.0f;
        int shaderLodLvL = 600;
        int quality = 0;
        // Levels 1 and 2 have their own presets. Any other value, such as MAX_LEVEL, 0 or 5, gets
        // full resolution, shader LOD 900 and quality level 1.
        switch (this.m_Level)
        {
            case 1:  //低品质
                resolutionScale = 0.7f;
                shaderLodLvL = 200;
                quality = 0;
                this.IsUseSceneEffect = true;
                this.IsPatricelRestrict = true;
                break;
            case 2:  //中等品质
                resolutionScale = 0.8f;
                shaderLodLvL = 300;
                quality = 1;
                this.IsUseSceneEffect = true;
                this.IsPatricelRestrict = true;
                break;
            default: // 原画
                resolutionScale = 1f;
                shaderLodLvL = 900;
                quality = 1;
                this.IsUseSceneEffect = true;
                this.IsPatricelRestrict = false;
                break;
        }

        // Engine settings change only when the level is new. A repeat call still refreshes the
        // flags and fires the callback.
        if (m_LastLevel != this.m_Level)
        {
            m_LastLevel = this.m_Level;
            Shader.globalMaximumLOD = shaderLodLvL;
            QualitySettings.SetQualityLevel(quality);
            if (Application.platform == RuntimePlatform.Android &&
                m_defaultResolution.height > 600 && m_defaultResolution.width > 600) 
            {
                // Caps the output height at 640 pixels. For example, a 960x1280 screen at level 1
                // gets min(0.7, 640/1280) = 0.5, so 480x640.
                if (m_defaultResolution.height > 640)
                {
                    resolutionScale = Mathf.Min(resolutionScale, (float)640 / m_defaultResolution.height);
                }
                Screen.SetResolution(Mathf.CeilToInt(m_defaultResolution.width * resolutionScale),
                    Mathf.CeilToInt(m_defaultResolution.height * resolutionScale), true);
            }
        }

        //初始化不调用回调
        if (!isinit && OnPerformanceChangeCall != null)
        {
            this.OnPerformanceChangeCall.Invoke();
        }
    }

    public void restrictParticles(GameObject effect)
    {
        if (!Instance.IsPatricelRestrict)
        {
            return;
        }

        ParticleSystem[] emitters = effect.GetComponentsInChildren<ParticleSystem>();
        if (emitters != null)
        {
            foreach (ParticleSystem emitter in emitters)
            {
                emitter.maxParticles = LOW_LEVEL_PARTICLE_NUM;
            }
        }
    }
}
