// Stand-in for the framework's System.Deployment, which Mono does not have: this program was not
// installed by ClickOnce, so CurrentDeployment throws InvalidDeploymentException, as the
// framework's does for such a program.
namespace System.Deployment.Application
{
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }

    public class ApplicationDeployment
    {
        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidDeploymentException("Application identity is not set: the program was not deployed by ClickOnce.");

        public Version CurrentVersion { get; }
    }
}
