/// <summary>
/// The additive Amplify materials' parameters: the same control as UltimateUniversalMaterialParameters, under the older name.
/// </summary>
public class AmplifyAddMaterialParameters : UltimateUniversalMaterialParameters
{
}
