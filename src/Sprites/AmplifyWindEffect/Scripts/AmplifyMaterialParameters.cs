/// <summary>
/// The Amplify materials' parameters: the same control as UltimateUniversalMaterialParameters, under the older name.
/// </summary>
public class AmplifyMaterialParameters : UltimateUniversalMaterialParameters
{
}
