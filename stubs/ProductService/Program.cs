// Starts the product service stand-in, by default on http://127.0.0.1:5001.
ProductService.ProductServer.Create(args.FirstOrDefault() ?? "http://127.0.0.1:5001").Run();
