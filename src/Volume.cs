using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class Volume : MonoBehaviour
{
    public AudioMixer masterVol;
    public Slider VolumeSlider;
    private float lastValue = 1;
    private float curVol;
    // Start is called before the first frame update
    void Start()
    {
    }
    public void VolumeChanged()
    {
        // Mixer attenuation in decibels is 20*log10(value): 1 gives 0 dB, 0.001 gives -60 dB. A
        // value of 0 would give negative infinity.
        masterVol.SetFloat("MasterVol",Mathf.Log10(VolumeSlider.value) * 20);
    }

    public void ToggleMute()
    {
        // Muting stores the current level and drops the slider to 0.001; a second call restores
        // it.
        if (VolumeSlider.value > 0.001f)
        {
            lastValue = VolumeSlider.value;
            VolumeSlider.value = 0.001f;
        }
        else
        {
            VolumeSlider.value = lastValue;
        }
        
    }
    

    // Update is called once per frame
    void Update()
    {
    }
}
