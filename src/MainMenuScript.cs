/*
 * Backs the main and settings menus. On a settings screen, Start fills the resolution dropdown
 * with distinct sizes and mirrors the fullscreen state. UI callbacks store choices, some straight
 * into VoxelData statics and others in fields that ConfirmSettings applies. Play and Quit move to
 * the next scene or leave the application.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;

using UnityEngine.UI;
using TMPro;
using UnityEngine.Audio;

public class MainMenuScript : MonoBehaviour
{
    public Slider sensSlider;
    public Slider distanceSlider;
    public Slider volumeSlider;
    public TextMeshProUGUI sensText;
    public TextMeshProUGUI distText;
    public AudioMixer mixer;
    /// <summary>
    /// Raw list from Screen.resolutions; actualRes holds the deduplicated sizes in dropdown order.
    /// </summary>
    Resolution[] resolutions;
    Resolution[] actualRes;
    public TMP_Dropdown resDrop;
    public Toggle toggle;
    int resInd;
    bool fullscreen = true;
    public bool isSettings;
    private void Start()
    {
        // Screens without settings widgets stop here, and ConfirmSettings returns early for them
        // too.
        if (!isSettings)
        {
            return;
        }
        resolutions = Screen.resolutions;

        resDrop.ClearOptions();

        List<string> options = new List<string>();

        int currentResIndex = 0;
        int actualResIndex = 0;

        for(int i = 0; i < resolutions.Length; i++)
        {
            Resolution r = resolutions[i];
            // Keeps a size only when it differs from the previous entry, so repeats of one width
            // and height (such as one per refresh rate) are dropped only when adjacent.
            if(i <= 0 || r.width != resolutions[i-1].width || r.height != resolutions[i -1].height)
            {
                string option = r.width + " x " + r.height;
                options.Add(option);

                if (r.width == Screen.width && r.height == Screen.height)
                {
                    // The dropdown starts on the entry matching the current screen size, or on 0
                    // if none does.
                    currentResIndex = actualResIndex;
                    resInd = actualResIndex;
                }

                actualResIndex++;
            }
        }
        // The second pass uses the same filter, so actualRes[i] matches dropdown option i.
        actualRes = new Resolution[actualResIndex];
        actualResIndex = 0;
        for (int i = 0; i < resolutions.Length; i++)
        {
            Resolution r = resolutions[i];
            if (i <= 0 || r.width != resolutions[i - 1].width || r.height != resolutions[i - 1].height)
            {
                actualRes[actualResIndex] = r;

                actualResIndex++;
            }
        }
        resDrop.AddOptions(options);
        resDrop.value = currentResIndex;
        resDrop.RefreshShownValue();

        toggle.isOn = Screen.fullScreen;
    }

    public void SetFullscreen(bool f)
    {
        // Stored only; ConfirmSettings applies it together with the resolution.
        fullscreen = f;
    }

    public void SetResolution(int index)
    {
        resInd = index;
    }
    public void SetSensitivity(float sens)
    {
        // Only refreshes the label; the slider value itself is read in ConfirmSettings.
        sensText.text = sens.ToString("F1");
    }
    public void SetDist(float dist)
    {
        distText.text = ((int)dist).ToString();
    }
    public void ConfirmSettings()
    {
        if (!isSettings)
        {
            return;
        }
        VoxelData.mouseSens = sensSlider.value;
        mixer.SetFloat("Volume", volumeSlider.value);
        Screen.SetResolution(actualRes[resInd].width, actualRes[resInd].height, fullscreen);
        // One slider sets both the initial load count and the view distance, truncated to whole
        // chunks.
        VoxelData.startLoadChunks = (int)distanceSlider.value;
        VoxelData.viewDistanceChunks = (int)distanceSlider.value;
    }
    public void SetThreading(bool b)
    {
        VoxelData.useThreading = b;
    }
    public void SetAlwaysDay(bool b)
    {
        VoxelData.alwaysDay = b;
    }
    public void SetStartWithGun(bool b)
    {
        VoxelData.spawnWithSword = b;
    }
    public void SetInvincible(bool b)
    {
        VoxelData.invulnerable = b;
    }
    public void SetSpawn(bool b)
    {
        VoxelData.spawnZombies = b;
    }
    public void SetSeed(string s)
    {
        VoxelData.seed = s.GetHashCode();
    }
    public void Play()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
    public void Quit()
    {
        Application.Quit();
    }
}
