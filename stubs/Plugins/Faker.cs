// Facade for Faker.Net's calls in the models (Faker.Net 2.0.163 is served but lacks Lorem.Characters and
// Company.Logo): each hands on to Bogus, with Italian data.
namespace Faker
{
	static class Data
	{
		public static readonly Bogus.Faker Faker = new Bogus.Faker("it");
	}

	public static class Lorem
	{
		public static string Characters(int length) => Data.Faker.Lorem.Letter(length);
	}

	public static class Company
	{
		public static string Name() => Data.Faker.Company.CompanyName();
		public static string Logo() => Data.Faker.Image.PlaceholderUrl(200, 200, Name());
	}

	public static class Name
	{
		public static string First() => Data.Faker.Name.FirstName();
	}

	public static class RandomNumber
	{
		public static int Next() => Data.Faker.Random.Int(0, int.MaxValue - 1);
	}

	public static class Address
	{
		public static string City() => Data.Faker.Address.City();
		public static string StreetAddress() => Data.Faker.Address.StreetAddress();
		public static string ZipCode() => Data.Faker.Address.ZipCode();
	}
}
