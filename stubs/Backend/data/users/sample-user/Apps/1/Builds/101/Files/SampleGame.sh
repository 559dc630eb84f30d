#!/bin/bash
echo "Sample Game 1.0.0.101 started with: $@"
sleep 5
echo "Sample Game exiting"
