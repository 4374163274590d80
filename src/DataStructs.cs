/*
 * Declares two plain value types with public fields and no behavior: ProbeData bundles four
 * readings, and probe_status gathers a probe's calibration factors, zero offsets, time constants,
 * battery and heater state, temperatures and pressure into one record.
 */
namespace GDownloader
{
/// <summary>
/// As a struct, each assignment copies all four fields; def is double while the other three are
/// float.
/// </summary>
public struct ProbeData {
     public float det;
     public double def;
     public float inX;
     public float inY;
}

/// <summary>
/// Large struct: every assignment or by-value argument copies all its fields, so a change made to a
/// copy never reaches the original.
/// </summary>
public struct probe_status {
	public string probe_type;
	public double gCal;
	public double T3_to_G_cal;
	public int T3_offset;
	public int inclXZero;
	public float inclXCal;
	public int inclYzero;
	public float inclYCal;

	public double drift;
	public int detZero;
	public double userGcorr;

	public double Gzero;

	public double Det_to_G_cal;

	public int LCD_backlight;

	public double T2_to_G_cal;
	
	public double T2_to_T3_cal;

	public double spring_elasticSlow_cal;
	public double spring_elasticMedium_cal;
	public double spring_elasticFast_cal;

	public int T2forG_time_constant;
	public int T2forT3_time_constant;

	public int spring_elasticSlow_timeconst;
	public int spring_elasticMedium_timeconst;
	public int spring_elasticFast_timeconst;
	public int T3forG_time_constant;

	public float incl_angle;

	public int nominal_pressure_cal;

	public float term_batt_1_voltage;
	public float term_batt_1_voltage_loaded;
	public float term_batt_2_voltage;
	public  float term_batt_2_voltage_loaded;
	public  float term_pwm_1;
	public  float term_pwm_2;

	public int term_ADcon_1;
	public int term_ADcon_2;

	public  bool term_aux_heater;
	/// <summary>
	/// term_plugged_in is a byte, not a bool like the neighbouring flags.
	/// </summary>
	public byte term_plugged_in;
	public bool term_calibrating;
	public int term_cal3_timeout;

	public  int term_cal2_timeout;
	public float term_T1;

	public float term_T2;
	public double T3;

	public float InX_for_G;
	public float InY_for_G;
	public double T3_for_G;
	
	public float T2_for_G;

	public  float T2_for_T3;

	public  int springElasticSlow;

	public int springElasticMedium;

	public int springElasticFast;

	public  bool dac_switch;

	public  int dac_code;

	public  bool comp_switch;

	public int mux_freq;

	public uint term_time;
	public double T3_average;
    public int term_pressure_cal;
    public uint pressure;
	
	}

}
