using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows;

namespace TalsaLia.effect {
	/// <summary>
	/// Input is sampler register 0, and Brightness, Contrast and Gamma feed shader constant
	/// registers 0, 1 and 2.
	/// </summary>
	public class BrightnessContrastGammaEffect : ShaderEffect {
		public BrightnessContrastGammaEffect() {
			// Resolved via UITool.AssemblyName, so the compiled shader must live in the assembly
			// that property names.
			PixelShader = new PixelShader() { UriSource = util.UITool.getResourceURI("lib/ImageShader.fxc") };
			// Pushes the current values to the shader registers so they are set before the first
			// render.
			UpdateShaderValue(InputProperty);
			UpdateShaderValue(BrightnessProperty);
			UpdateShaderValue(ContrastProperty);
			UpdateShaderValue(AlphaProperty);
			// The registered defaults are 0; these assignments set 1 and push it to the shader
			// through the constant callbacks.
			Brightness = 1;
			Contrast = 1;
			Gamma = 1;
		}

		/// <summary>
		/// The image in that brightness, contrast and gamma should be changed.
		/// </summary>
		public Brush Input {
			get { return (Brush)GetValue(InputProperty); }
			set { SetValue(InputProperty, value); }
		}

		/// <summary>
		/// The sampler for the <see cref="Input" /> value.
		/// </summary>
		public static readonly DependencyProperty InputProperty =
				RegisterPixelShaderSamplerProperty("Input", typeof(BrightnessContrastGammaEffect), 0);

		/// <summary>
		/// The value of the Brightness property.
		/// </summary>
		public double Brightness {
			get { return (double)GetValue(BrightnessProperty); }
			set { SetValue(BrightnessProperty, value); }
		}

		/// <summary>
		/// The dependency property of the <see cref="Brightness" /> property.
		/// </summary>
		public static readonly DependencyProperty BrightnessProperty =
				DependencyProperty.Register("Brightness", typeof(double), typeof(BrightnessContrastGammaEffect),
				new UIPropertyMetadata(0.0d, PixelShaderConstantCallback(0)));

		/// <summary>
		/// The value of the "Contrast" property.
		/// </summary>
		public double Contrast {
			get { return (double)GetValue(ContrastProperty); }
			set { SetValue(ContrastProperty, value); }
		}

		/// <summary>
		/// The dependency property of the <see cref="Contrast" /> property.
		/// </summary>
		public static readonly DependencyProperty ContrastProperty =
				DependencyProperty.Register("Contrast", typeof(double), typeof(BrightnessContrastGammaEffect),
				new UIPropertyMetadata(0.0d, PixelShaderConstantCallback(1)));

		/// <summary>
		/// The value of the "Gamma" property.
		/// </summary>
		public double Gamma {
			// The backing field is AlphaProperty but its registered name is "Gamma", so bindings
			// and styles must use "Gamma".
			get { return (double)GetValue(AlphaProperty); }
			set { SetValue(AlphaProperty, value); }
		}

		/// <summary>
		/// The dependency property of the <see cref="Gamma" /> property.
		/// </summary>
		public static readonly DependencyProperty AlphaProperty =
				DependencyProperty.Register("Gamma", typeof(double), typeof(BrightnessContrastGammaEffect),
				new UIPropertyMetadata(0.0d, PixelShaderConstantCallback(2)));
	}
}
